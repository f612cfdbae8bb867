// Stand-in for the Unity engine (UnityEngine core): Texture, RenderTexture, MovieTexture and Sprite. Holders of
// sizes and play state; no pixels are kept or drawn.
using System;

namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
    }

    // A color or depth surface of a render texture.
    public struct RenderBuffer
    {
        internal RenderTexture m_Owner;
        internal bool m_Depth;
    }

    public class RenderTexture : Texture
    {
        RenderTexture() { }

        // depth: bits of the depth buffer, which holds nothing here.
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        // The target that drawing goes to; null is the screen.
        public static RenderTexture active { get; set; }

        public RenderBuffer colorBuffer { get { return new RenderBuffer { m_Owner = this, m_Depth = false }; } }
        public RenderBuffer depthBuffer { get { return new RenderBuffer { m_Owner = this, m_Depth = true }; } }

        // Frees the texture's GPU memory; none is held here.
        public void Release() { }
    }

    // A movie clip; no frames are decoded.
    public sealed class MovieTexture : Texture
    {
        public bool loop { get; set; }

        public void Play() { }
        public void Stop() { }
    }

    public sealed class Sprite : Object
    {
    }
}
