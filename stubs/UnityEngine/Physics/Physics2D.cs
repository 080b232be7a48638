// Stand-in for UnityEngine.Physics2D (Unity engine): settings kept, no simulation (a step is handed to the start); the queries test real geometry against the live colliders.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        private static readonly HashSet<(int, int)> s_IgnoredPairs = new HashSet<(int, int)>();

        public static bool autoSimulation { get; set; } = true;
        public static bool autoSyncTransforms { get; set; } = true;

        /// <summary>Colliders are read from their transforms at each query, so there is nothing to sync.</summary>
        public static void SyncTransforms() { }

        /// <summary>Not a Unity API: raised at each step that Simulate is asked for, where the start finds and reports the step's contacts.</summary>
        public static event Action<float> Simulated;

        /// <summary>Nothing is simulated: the step is handed to <see cref="Simulated"/>; returns false.</summary>
        public static bool Simulate(float step)
        {
            Simulated?.Invoke(step);
            return false;
        }

        /// <summary>Not a Unity API: back to the start-up settings, for a reset of the stand-in world.</summary>
        internal static void Reset()
        {
            autoSimulation = true;
            autoSyncTransforms = true;
            s_IgnoredPairs.Clear();
            Simulated = null;
        }

        #region Ignore

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2) => IgnoreCollision(collider1, collider2, true);

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore)
        {
            if (Object.IsNull(collider1) || Object.IsNull(collider2)) throw new ArgumentNullException(Object.IsNull(collider1) ? "collider1" : "collider2");
            if (ignore) s_IgnoredPairs.Add(Pair(collider1, collider2));
            else s_IgnoredPairs.Remove(Pair(collider1, collider2));
        }

        internal static bool IsIgnored(Collider2D a, Collider2D b) => s_IgnoredPairs.Contains(Pair(a, b));

        private static (int, int) Pair(Collider2D a, Collider2D b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        #endregion

        #region Queries

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers)
            => Overlapping(Shape2D.Circle(point, radius), layerMask).ToArray();

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers)
            => Fill(Overlapping(Shape2D.Circle(point, radius), layerMask), results);

        /// <summary>The first collider overlapping the axis-aligned rectangle with corners pointA and pointB.</summary>
        public static Collider2D OverlapArea(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers)
        {
            Vector2 min = Vector2.Min(pointA, pointB), max = Vector2.Max(pointA, pointB);
            return Overlapping(Shape2D.Box((min + max) * 0.5f, max - min, 0f, 0f), layerMask).FirstOrDefault();
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            List<RaycastHit2D> hits = RayHits(origin, direction, distance, layerMask);
            return hits.Count > 0 ? hits[0] : new RaycastHit2D();
        }

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => Fill(RayHits(origin, direction, distance, layerMask), results);

        public static int BoxCastNonAlloc(Vector2 origin, Vector2 size, float angle, Vector2 direction, RaycastHit2D[] results, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
            => CastShape(Shape2D.Box(origin, size, angle, 0f), direction, distance, results, layerMask, null);

        /// <summary>Distance between the two colliders; not valid where either is disabled or inactive.</summary>
        public static ColliderDistance2D Distance(Collider2D colliderA, Collider2D colliderB)
        {
            if (Object.IsNull(colliderA) || Object.IsNull(colliderB)) throw new ArgumentNullException(Object.IsNull(colliderA) ? "colliderA" : "colliderB");
            if (!colliderA.IsLive || !colliderB.IsLive) return new ColliderDistance2D();
            return Shape2D.Distance(colliderA.WorldShape(), colliderB.WorldShape());
        }

        #endregion

        #region Helpers

        private static bool InMask(Collider2D c, int layerMask) => (layerMask & (1 << c.gameObject.layer)) != 0;

        private static IEnumerable<Collider2D> Overlapping(Shape2D shape, int layerMask)
        {
            Bounds area = shape.WorldBounds(0f);
            foreach (Collider2D c in Collider2D.Live())
            {
                if (!InMask(c, layerMask)) continue;
                Shape2D other = c.WorldShape();
                if (!Intersects2D(area, other.WorldBounds(0f))) continue;
                if (Shape2D.Overlaps(shape, other)) yield return c;
            }
        }

        private static bool Intersects2D(Bounds a, Bounds b)
            => a.min.x <= b.max.x + 1E-4f && a.max.x >= b.min.x - 1E-4f && a.min.y <= b.max.y + 1E-4f && a.max.y >= b.min.y - 1E-4f;

        private static List<RaycastHit2D> RayHits(Vector2 origin, Vector2 direction, float distance, int layerMask)
        {
            Vector2 u = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Collider2D.Live())
            {
                if (!InMask(c, layerMask)) continue;
                if (Shape2D.Ray(origin, u, distance, c.WorldShape(), out float t, out Vector2 point, out Vector2 normal))
                {
                    hits.Add(new RaycastHit2D { m_Collider = c, m_Point = point, m_Normal = normal, m_Distance = t });
                }
            }
            hits.Sort((a, b) => a.m_Distance.CompareTo(b.m_Distance));
            return hits;
        }

        /// <summary>Sweeps a shape along direction against the live colliders; fills results nearest first.</summary>
        internal static int CastShape(Shape2D shape, Vector2 direction, float distance, RaycastHit2D[] results, int layerMask, Func<Collider2D, bool> accept)
        {
            Vector2 u = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (Collider2D c in Collider2D.Live())
            {
                if (!InMask(c, layerMask) || (accept != null && !accept(c))) continue;
                if (Shape2D.Cast(shape, u, distance, c.WorldShape(), out float t, out Vector2 point, out Vector2 normal))
                {
                    hits.Add(new RaycastHit2D { m_Collider = c, m_Point = point, m_Normal = normal, m_Distance = t });
                }
            }
            hits.Sort((a, b) => a.m_Distance.CompareTo(b.m_Distance));
            return Fill(hits, results);
        }

        private static int Fill<T>(IEnumerable<T> items, T[] results)
        {
            if (results == null) return 0;
            int count = 0;
            foreach (T item in items)
            {
                if (count >= results.Length) break;
                results[count++] = item;
            }
            return count;
        }

        #endregion
    }
}
