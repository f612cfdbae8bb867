// Stand-in for the Unity engine (UnityEngine core): Material and Shader. A material keeps the colors, floats,
// textures, offsets and keywords set on it; no shader is compiled, so there are no passes to draw with.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_Props = new Dictionary<string, object>();
        readonly HashSet<string> m_Keywords = new HashSet<string>();

        // The renderer whose own copy this is.
        internal Renderer m_InstanceOwner;

        Material() { }

        public Material(Material source)
        {
            name = source.name;
            foreach (KeyValuePair<string, object> kv in source.m_Props) m_Props[kv.Key] = kv.Value;
            foreach (string k in source.m_Keywords) m_Keywords.Add(k);
        }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }

        // True when the material holds the property.
        public bool HasProperty(string propertyName) { return m_Props.ContainsKey(propertyName); }

        T Get<T>(string name)
        {
            object v;
            if (m_Props.TryGetValue(name, out v) && v is T) return (T)v;
            return default(T);
        }

        public void SetColor(string propertyName, Color color) { m_Props[propertyName] = color; }
        public Color GetColor(string propertyName) { return Get<Color>(propertyName); }

        public void SetFloat(string propertyName, float value) { m_Props[propertyName] = value; }
        public float GetFloat(string propertyName)
        {
            object v;
            if (!m_Props.TryGetValue(propertyName, out v)) return 0f;
            if (v is float) return (float)v;
            if (v is int) return (int)v;
            return 0f;
        }

        public void SetTexture(string propertyName, Texture texture) { m_Props[propertyName] = texture; }

        public void SetTextureOffset(string propertyName, Vector2 offset) { m_Props[propertyName + "_ST.offset"] = offset; }

        public void SetTextureScale(string propertyName, Vector2 scale) { m_Props[propertyName + "_ST.scale"] = scale; }

        public void EnableKeyword(string keyword) { m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) { m_Keywords.Remove(keyword); }
        public bool IsKeywordEnabled(string keyword) { return m_Keywords.Contains(keyword); }

        public string[] shaderKeywords
        {
            get { return new List<string>(m_Keywords).ToArray(); }
            set
            {
                m_Keywords.Clear();
                if (value != null) foreach (string k in value) m_Keywords.Add(k);
            }
        }

        // No shader is compiled here, so a material has no passes and none can be set for drawing.
        public int passCount { get { return 0; } }
        public bool SetPass(int pass) { return false; }
    }
}
