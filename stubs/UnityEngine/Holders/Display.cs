// Stand-in for the Unity engine (UnityEngine core): Screen, RenderSettings, Graphics, GL, Gizmos, GUI, GUITexture
// and Light. Holders of settings; there is no display, so nothing is drawn.
using System;

namespace UnityEngine
{
    // A headless screen of fixed size.
    public sealed class Screen
    {
        internal static int s_Width = 1920;
        internal static int s_Height = 1080;

        public static int width { get { return s_Width; } }
        public static int height { get { return s_Height; } }
    }

    public sealed class RenderSettings : Object
    {
        public static bool fog { get; set; }
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
    }

    public sealed class Graphics
    {
        // Copies the source into the active target through the material's shader; no pixels are kept here.
        public static void Blit(Texture source, Material mat) { }

        // Makes dest the active target and copies the source into it; no pixels are kept here.
        public static void Blit(Texture source, RenderTexture dest, Material mat) { RenderTexture.active = dest; }

        public static void SetRenderTarget(RenderTexture rt) { RenderTexture.active = rt; }

        public static void SetRenderTarget(RenderBuffer colorBuffer, RenderBuffer depthBuffer) { RenderTexture.active = colorBuffer.m_Owner; }

        // Draws right away with the current pass; nothing is drawn here.
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
    }

    public sealed class GL
    {
        // Clears the active target; no pixels are kept here.
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
    }

    // Editor-only drawing; the color and matrix are kept, lines go nowhere.
    public sealed class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawLine(Vector3 from, Vector3 to) { }
    }

    // Immediate-mode GUI; with no display and no pointer, no button is ever clicked.
    public class GUI
    {
        public static bool Button(Rect position, string text) { return false; }
    }

    public class GUIElement : Behaviour
    {
    }

    public sealed class GUITexture : GUIElement
    {
        public Color color { get; set; } = new Color(0.5f, 0.5f, 0.5f, 0.5f);
        public Texture texture { get; set; }
        public Rect pixelInset { get; set; }
    }

    public sealed class GUILayer : Behaviour
    {
    }

    public sealed class Light : Behaviour
    {
    }
}
