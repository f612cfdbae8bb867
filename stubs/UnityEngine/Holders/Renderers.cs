// Stand-in for the Unity engine (UnityEngine core): Renderer and its kinds, MeshFilter and Mesh. Holders of
// materials and geometry; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }

    public enum ReflectionProbeUsage
    {
        Off = 0,
        BlendProbes = 1,
        BlendProbesAndSkybox = 2,
        Simple = 3
    }
}

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public Rendering.ReflectionProbeUsage reflectionProbeUsage { get; set; } = Rendering.ReflectionProbeUsage.BlendProbes;
        public bool useLightProbes { get; set; } = true;

        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }

        // This renderer's own copy of the first material, made on first access.
        public Material material
        {
            get
            {
                if (m_Materials.Length == 0) return null;
                Own(0);
                return m_Materials[0];
            }
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
            }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < m_Materials.Length; i++) Own(i);
                return (Material[])m_Materials.Clone();
            }
            set { sharedMaterials = value; }
        }

        void Own(int i)
        {
            Material m = m_Materials[i];
            if (m == null || ReferenceEquals(m.m_InstanceOwner, this)) return;
            Material copy = new Material(m);
            copy.name = m.name + " (Instance)";
            copy.m_InstanceOwner = this;
            m_Materials[i] = copy;
        }

        // Geometry in local space that the bounds are taken from; none for a plain renderer.
        internal virtual Mesh BoundsMesh { get { return null; } }

        // World-space box around the renderer's geometry; a point at the object's position when it has none.
        public Bounds bounds
        {
            get
            {
                Transform t = transform;
                Mesh mesh = BoundsMesh;
                // Skinned, sprite and line renderers don't override BoundsMesh, so here they
                // always get a zero-size box at their position, while in Unity their bounds
                // enclose their geometry.
                if (mesh == null) return new Bounds(t.position, Vector3.zero);
                Bounds local = mesh.bounds;
                Matrix4x4 m = t.localToWorldMatrix;
                Vector3 lo = local.min, hi = local.max;
                Bounds b = new Bounds(m.MultiplyPoint3x4(lo), Vector3.zero);
                for (int i = 1; i < 8; i++)
                    b.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? hi.x : lo.x, (i & 2) != 0 ? hi.y : lo.y, (i & 4) != 0 ? hi.z : lo.z)));
                return b;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Mesh BoundsMesh
        {
            get
            {
                MeshFilter f = GetComponent<MeshFilter>();
                return f != null ? f.sharedMesh : null;
            }
        }
    }

    public class SkinnedMeshRenderer : Renderer
    {
    }

    public sealed class SpriteRenderer : Renderer
    {
    }

    public class LineRenderer : Renderer
    {
        Vector3[] m_Positions = new Vector3[0];

        public void SetVertexCount(int count) { Array.Resize(ref m_Positions, Math.Max(0, count)); }

        public void SetPosition(int index, Vector3 position)
        {
            if (index < 0 || index >= m_Positions.Length)
            {
                Debug.LogError("LineRenderer.SetPosition index out of bounds!");
                return;
            }
            m_Positions[index] = position;
        }

        /// <summary>
        /// The widths are dropped here; Unity keeps them as the line's start and end width.
        /// </summary>
        public void SetWidth(float start, float end)
        {
        }
    }

    public sealed class MeshFilter : Component
    {
        internal Mesh sharedMesh;

        // This filter's own copy of the mesh, made on first access; a new empty mesh when it has none.
        public Mesh mesh
        {
            get
            {
                Mesh m = sharedMesh;
                if (m == null)
                {
                    m = new Mesh();
                    m.m_InstanceOwner = this;
                    sharedMesh = m;
                }
                else if (!ReferenceEquals(m.m_InstanceOwner, this))
                {
                    Mesh copy = m.Copy();
                    copy.name = m.name + " Instance";
                    copy.m_InstanceOwner = this;
                    sharedMesh = copy;
                }
                return sharedMesh;
            }
            set { sharedMesh = value; }
        }
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0];
        Vector3[] m_Normals = new Vector3[0];
        Vector4[] m_Tangents = new Vector4[0];
        Vector2[] m_Uv = new Vector2[0];
        Color[] m_Colors = new Color[0];
        int[] m_Triangles = new int[0];

        // The filter whose own copy this is.
        internal MeshFilter m_InstanceOwner;

        public Mesh() { }

        internal Mesh Copy()
        {
            Mesh m = new Mesh();
            m.m_Vertices = (Vector3[])m_Vertices.Clone();
            m.m_Normals = (Vector3[])m_Normals.Clone();
            m.m_Tangents = (Vector4[])m_Tangents.Clone();
            m.m_Uv = (Vector2[])m_Uv.Clone();
            m.m_Colors = (Color[])m_Colors.Clone();
            m.m_Triangles = (int[])m_Triangles.Clone();
            m.bounds = bounds;
            return m;
        }

        public Bounds bounds { get; set; }

        public int vertexCount { get { return m_Vertices.Length; } }

        // Getters hand out copies, as the engine does.
        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set
            {
                m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0];
                RecalculateBounds();
            }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])m_Normals.Clone(); }
            set { m_Normals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        }

        public Vector4[] tangents
        {
            get { return (Vector4[])m_Tangents.Clone(); }
            set { m_Tangents = value != null ? (Vector4[])value.Clone() : new Vector4[0]; }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])m_Uv.Clone(); }
            set { m_Uv = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        }

        public Color[] colors
        {
            get { return (Color[])m_Colors.Clone(); }
            set { m_Colors = value != null ? (Color[])value.Clone() : new Color[0]; }
        }

        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            set
            {
                // Only the range of each index is checked here; Unity also rejects an array whose
                // length isn't a multiple of three, which this setter accepts.
                int[] t = value ?? new int[0];
                foreach (int i in t)
                {
                    if (i < 0 || i >= m_Vertices.Length)
                    {
                        Debug.LogError("Mesh.triangles is out of bounds. The supplied triangle indices refer to vertices that are outside of the vertex array.");
                        return;
                    }
                }
                m_Triangles = (int[])t.Clone();
            }
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            Bounds b = new Bounds(m_Vertices[0], Vector3.zero);
            for (int i = 1; i < m_Vertices.Length; i++) b.Encapsulate(m_Vertices[i]);
            bounds = b;
        }

        // Per-vertex normals: the normalized sum of the faces that use the vertex.
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i], b = m_Triangles[i + 1], c = m_Triangles[i + 2];
                Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                n[a] += face;
                n[b] += face;
                n[c] += face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        // Reorders data for the GPU in the engine; the geometry is unchanged, so nothing to do here.
        public void Optimize() { }
    }
}
