// Stand-in for UnityEngine.Collider and BoxCollider (Unity engine, 3D): values kept and world bounds computed.
namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] private bool m_Enabled = true;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        /// <summary>World-space bounds; empty where the collider is disabled or inactive.</summary>
        public Bounds bounds
        {
            get
            {
                if (IsNull(this) || !m_Enabled || m_GameObject == null || !m_GameObject.activeInHierarchy) return new Bounds(Vector3.zero, Vector3.zero);
                return WorldBounds();
            }
        }

        internal virtual Bounds WorldBounds() => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider : Collider
    {
        [SerializeField] private Vector3 m_Center;
        [SerializeField] private Vector3 m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override Bounds WorldBounds()
        {
            Vector3 h = m_Size * 0.5f;
            var b = new Bounds(transform.TransformPoint(m_Center - h), Vector3.zero);
            for (int i = 1; i < 8; i++)
            {
                var corner = new Vector3((i & 1) != 0 ? h.x : -h.x, (i & 2) != 0 ? h.y : -h.y, (i & 4) != 0 ? h.z : -h.z);
                b.Encapsulate(transform.TransformPoint(m_Center + corner));
            }
            return b;
        }
    }
}
