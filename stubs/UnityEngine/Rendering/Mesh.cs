// Stand-in for UnityEngine.Mesh and MeshFilter (Unity engine): vertex data kept in arrays; bounds computed from vertices.
using System;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private Vector2[] m_UV = new Vector2[0];
        private Vector2[] m_UV2 = new Vector2[0];
        private Vector2[] m_UV3 = new Vector2[0];
        private Color[] m_Colors = new Color[0];
        private int[] m_Triangles = new int[0];

        public Mesh() { }

        /// <summary>Arrays are copied in and out, as Unity does.</summary>
        public Vector3[] vertices { get { return Copy(m_Vertices); } set { m_Vertices = Copy(value); } }
        public Vector2[] uv { get { return Copy(m_UV); } set { m_UV = Copy(value); } }
        public Vector2[] uv2 { get { return Copy(m_UV2); } set { m_UV2 = Copy(value); } }
        public Vector2[] uv3 { get { return Copy(m_UV3); } set { m_UV3 = Copy(value); } }
        public Color[] colors { get { return Copy(m_Colors); } set { m_Colors = Copy(value); } }
        public int[] triangles { get { return Copy(m_Triangles); } set { m_Triangles = Copy(value); } }

        public int vertexCount => m_Vertices.Length;

        public Bounds bounds { get; set; }

        public void Clear()
        {
            m_Vertices = new Vector3[0];
            m_UV = new Vector2[0];
            m_UV2 = new Vector2[0];
            m_UV3 = new Vector2[0];
            m_Colors = new Color[0];
            m_Triangles = new int[0];
            bounds = new Bounds();
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                bounds = new Bounds();
                return;
            }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            for (int i = 1; i < m_Vertices.Length; i++)
            {
                min = Vector3.Min(min, m_Vertices[i]);
                max = Vector3.Max(max, m_Vertices[i]);
            }
            var b = new Bounds();
            b.SetMinMax(min, max);
            bounds = b;
        }

        internal override Object CloneAsset()
        {
            var copy = new Mesh();
            copy.m_Vertices = m_Vertices;
            copy.m_UV = m_UV;
            copy.m_UV2 = m_UV2;
            copy.m_UV3 = m_UV3;
            copy.m_Colors = m_Colors;
            copy.m_Triangles = m_Triangles;
            copy.bounds = bounds;
            return copy;
        }

        private static T[] Copy<T>(T[] source) => source == null ? new T[0] : (T[])source.Clone();
    }

    public sealed class MeshFilter : Component
    {
        [SerializeField] private Mesh m_Mesh;
        private Mesh m_OwnedMesh;

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
            set { m_Mesh = value; }
        }

        /// <summary>As Unity: a read makes a copy of a shared mesh it does not own (or a new empty mesh); a mesh set here is owned.</summary>
        public Mesh mesh
        {
            get
            {
                if (IsNull(m_Mesh) || !ReferenceEquals(m_Mesh, m_OwnedMesh))
                {
                    Mesh copy = IsNull(m_Mesh) ? new Mesh() : (Mesh)m_Mesh.CloneAsset();
                    copy.name = IsNull(m_Mesh) ? "" : m_Mesh.name + " Instance";
                    m_Mesh = m_OwnedMesh = copy;
                }
                return m_Mesh;
            }
            set { m_Mesh = m_OwnedMesh = value; }
        }
    }
}
