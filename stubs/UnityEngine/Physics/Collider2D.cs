// Stand-in for UnityEngine.Collider2D (Unity engine): a shape on the live object, tested for real by the queries (no simulation).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> s_All = new List<Collider2D>();

        [SerializeField] private Vector2 m_Offset;
        [SerializeField] private bool m_IsTrigger;

        internal Collider2D()
        {
            s_All.Add(this);
        }

        public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }

        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        /// <summary>The Rigidbody2D on this object or a parent.</summary>
        public Rigidbody2D attachedRigidbody => m_GameObject == null ? null : m_GameObject.GetComponentInParent<Rigidbody2D>(true);

        /// <summary>World-space bounds of the shape; empty where the collider is disabled or inactive.</summary>
        public Bounds bounds => IsLive ? WorldShape().WorldBounds(transform.position.z) : new Bounds(Vector3.zero, Vector3.zero);

        public ColliderDistance2D Distance(Collider2D collider) => Physics2D.Distance(this, collider);

        /// <summary>Sweeps this shape along direction; hits on the other live colliders, nearest first.</summary>
        public int Cast(Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, bool ignoreSiblingColliders = true)
        {
            if (!IsLive) return 0;
            Rigidbody2D body = attachedRigidbody;
            return Physics2D.CastShape(WorldShape(), direction, distance, results, Physics2D.AllLayers,
                c => c != this && !(ignoreSiblingColliders && body != null && c.attachedRigidbody == body));
        }

        /// <summary>The live colliders that overlap this one now, where the physics would let them touch.</summary>
        public int GetContacts(Collider2D[] colliders)
        {
            if (!IsLive || colliders == null) return 0;
            Shape2D shape = WorldShape();
            Rigidbody2D body = attachedRigidbody;
            int count = 0;
            foreach (Collider2D other in Live())
            {
                if (count >= colliders.Length) break;
                if (other == this || Physics2D.IsIgnored(this, other)) continue;
                Rigidbody2D otherBody = other.attachedRigidbody;
                if (body == null && otherBody == null) continue;
                if (body != null && otherBody == body) continue;
                if (Shape2D.Overlaps(shape, other.WorldShape())) colliders[count++] = other;
            }
            return count;
        }

        #region Geometry

        internal bool IsLive => !IsNull(this) && m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy;

        internal static IEnumerable<Collider2D> Live()
        {
            s_All.RemoveAll(c => c.m_IsDestroyed);
            foreach (Collider2D c in s_All.ToArray())
            {
                if (c.IsLive) yield return c;
            }
        }

        internal Vector2 ToWorld(Vector2 local)
        {
            Vector2 p = local + m_Offset;
            return transform.TransformPoint(new Vector3(p.x, p.y, 0f));
        }

        internal float ScaledRadius(float radius)
        {
            Vector3 s = transform.lossyScale;
            return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
        }

        internal Vector2[] ToWorld(Vector2[] local)
        {
            var world = new Vector2[local.Length];
            for (int i = 0; i < local.Length; i++) world[i] = ToWorld(local[i]);
            return world;
        }

        internal virtual Shape2D WorldShape() => Shape2D.Point(ToWorld(Vector2.zero));

        #endregion
    }
}
