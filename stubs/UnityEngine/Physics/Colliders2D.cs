// Stand-in for UnityEngine.BoxCollider2D, CircleCollider2D, PolygonCollider2D and EdgeCollider2D (Unity engine): their shapes in world space.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class BoxCollider2D : Collider2D
    {
        [SerializeField] private Vector2 m_Size = Vector2.one;
        [SerializeField] private float m_EdgeRadius;

        public Vector2 size { get { return m_Size; } set { m_Size = value; } }
        public float edgeRadius { get { return m_EdgeRadius; } set { m_EdgeRadius = value; } }

        internal override Shape2D WorldShape()
        {
            Vector2 h = m_Size * 0.5f;
            return Shape2D.Polygon(ToWorld(new[] { new Vector2(-h.x, -h.y), new Vector2(h.x, -h.y), new Vector2(h.x, h.y), new Vector2(-h.x, h.y) }), ScaledRadius(m_EdgeRadius));
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        [SerializeField] private float m_Radius = 0.5f;

        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        internal override Shape2D WorldShape() => Shape2D.Circle(ToWorld(Vector2.zero), ScaledRadius(m_Radius));
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        [SerializeField] private List<Vector2[]> m_Paths = new List<Vector2[]> { DefaultPentagon() };

        private static Vector2[] DefaultPentagon()
        {
            var points = new Vector2[5];
            for (int i = 0; i < 5; i++)
            {
                float a = (90f + 72f * i) * Mathf.Deg2Rad;
                points[i] = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * 0.5f;
            }
            return points;
        }

        /// <summary>Path 0.</summary>
        public Vector2[] points
        {
            get { return m_Paths.Count > 0 ? (Vector2[])m_Paths[0].Clone() : new Vector2[0]; }
            set
            {
                if (m_Paths.Count == 0) m_Paths.Add(null);
                m_Paths[0] = value == null ? new Vector2[0] : (Vector2[])value.Clone();
            }
        }

        public int pathCount
        {
            get { return m_Paths.Count; }
            set
            {
                while (m_Paths.Count > value) m_Paths.RemoveAt(m_Paths.Count - 1);
                while (m_Paths.Count < value) m_Paths.Add(new Vector2[0]);
            }
        }

        public Vector2[] GetPath(int index) => (Vector2[])m_Paths[index].Clone();

        public void SetPath(int index, Vector2[] points)
        {
            if (index >= m_Paths.Count) pathCount = index + 1;
            m_Paths[index] = points == null ? new Vector2[0] : (Vector2[])points.Clone();
        }

        internal override Shape2D WorldShape()
        {
            var shape = new Shape2D();
            foreach (Vector2[] path in m_Paths) shape.AddOutline(ToWorld(path));
            return shape;
        }
    }

    public sealed class EdgeCollider2D : Collider2D
    {
        [SerializeField] private Vector2[] m_Points = { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };
        [SerializeField] private float m_EdgeRadius;

        public Vector2[] points
        {
            get { return (Vector2[])m_Points.Clone(); }
            set { m_Points = value == null ? new Vector2[0] : (Vector2[])value.Clone(); }
        }

        public float edgeRadius { get { return m_EdgeRadius; } set { m_EdgeRadius = value; } }

        internal override Shape2D WorldShape() => Shape2D.Chain(ToWorld(m_Points), ScaledRadius(m_EdgeRadius));
    }
}
