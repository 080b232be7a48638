// Stand-in for UnityEngine.Collision2D and ContactPoint2D (Unity engine): what OnCollision*2D receives; a test or the host builds it.
namespace UnityEngine
{
    public struct ContactPoint2D
    {
        private Vector2 m_Point;
        private Vector2 m_Normal;

        /// <summary>Not a Unity API: for the tests and the host, which play the collisions.</summary>
        public ContactPoint2D(Vector2 point, Vector2 normal)
        {
            m_Point = point;
            m_Normal = normal;
        }

        public Vector2 point => m_Point;
        public Vector2 normal => m_Normal;
    }

    public class Collision2D
    {
        private readonly Collider2D m_Collider;
        private readonly Collider2D m_OtherCollider;
        private readonly ContactPoint2D[] m_Contacts;

        public Collision2D() : this(null, null, new ContactPoint2D[0]) { }

        /// <summary>
        /// Not a Unity API: for the tests and the host. collider is the incoming one, otherCollider the receiver's.
        /// Without contacts, one contact is taken from the geometry where the two touch or overlap.
        /// </summary>
        public Collision2D(Collider2D collider, Collider2D otherCollider, ContactPoint2D[] contacts = null)
        {
            m_Collider = collider;
            m_OtherCollider = otherCollider;
            m_Contacts = contacts ?? ContactsFromGeometry(collider, otherCollider);
        }

        public Collider2D collider => m_Collider;
        public Collider2D otherCollider => m_OtherCollider;
        public ContactPoint2D[] contacts => m_Contacts;

        private static ContactPoint2D[] ContactsFromGeometry(Collider2D collider, Collider2D otherCollider)
        {
            if (Object.IsNull(collider) || Object.IsNull(otherCollider) || !collider.IsLive || !otherCollider.IsLive) return new ContactPoint2D[0];
            ColliderDistance2D d = Physics2D.Distance(collider, otherCollider);
            if (!d.isValid || d.distance > 0.01f) return new ContactPoint2D[0];
            return new[] { new ContactPoint2D((d.pointA + d.pointB) * 0.5f, -d.normal) };
        }
    }
}
