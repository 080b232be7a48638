// Stand-in for UnityEngine.RaycastHit2D and ColliderDistance2D (Unity engine): results of the 2D queries.
namespace UnityEngine
{
    public struct RaycastHit2D
    {
        internal Collider2D m_Collider;
        internal Vector2 m_Point;
        internal Vector2 m_Normal;
        internal float m_Distance;

        public Collider2D collider => m_Collider;
        public Vector2 point { get { return m_Point; } set { m_Point = value; } }
        public Vector2 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
    }

    public struct ColliderDistance2D
    {
        internal Vector2 m_PointA;
        internal Vector2 m_PointB;
        internal Vector2 m_Normal;
        internal float m_Distance;
        internal bool m_IsOverlapped;
        internal bool m_IsValid;

        public Vector2 pointA { get { return m_PointA; } set { m_PointA = value; } }
        public Vector2 pointB { get { return m_PointB; } set { m_PointB = value; } }
        /// <summary>Points from pointB to pointA: pointA = pointB + normal * distance.</summary>
        public Vector2 normal => m_Normal;
        /// <summary>Negative where the colliders overlap.</summary>
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public bool isOverlapped => m_IsOverlapped;
        public bool isValid { get { return m_IsValid; } set { m_IsValid = value; } }
    }
}
