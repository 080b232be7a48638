// Stand-in for the 2D physics engine's geometry (Unity engine): world-space shapes and their overlap, distance and cast tests.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A shape in world space: segments (a circle is one degenerate segment) inflated by a radius, and closed
    /// outlines whose inside is solid (boxes, polygons). Edges are segments only, with no inside.
    /// </summary>
    internal sealed class Shape2D
    {
        private const float EPSILON = 1E-6f;

        internal readonly List<Vector2> SegA = new List<Vector2>();
        internal readonly List<Vector2> SegB = new List<Vector2>();
        internal readonly List<Vector2[]> Solids = new List<Vector2[]>();
        internal float Radius;

        #region Building

        internal static Shape2D Circle(Vector2 center, float radius)
        {
            var s = new Shape2D { Radius = Mathf.Abs(radius) };
            s.SegA.Add(center);
            s.SegB.Add(center);
            return s;
        }

        internal static Shape2D Point(Vector2 p) => Circle(p, 0f);

        internal static Shape2D Polygon(Vector2[] outline, float radius)
        {
            var s = new Shape2D { Radius = Mathf.Abs(radius) };
            s.AddOutline(outline);
            return s;
        }

        internal static Shape2D Chain(Vector2[] points, float radius)
        {
            var s = new Shape2D { Radius = Mathf.Abs(radius) };
            if (points.Length == 1)
            {
                s.SegA.Add(points[0]);
                s.SegB.Add(points[0]);
            }
            for (int i = 0; i + 1 < points.Length; i++)
            {
                s.SegA.Add(points[i]);
                s.SegB.Add(points[i + 1]);
            }
            return s;
        }

        /// <summary>A box of the given size centred on center, turned by angle degrees.</summary>
        internal static Shape2D Box(Vector2 center, Vector2 size, float angle, float radius)
        {
            Vector2 h = new Vector2(Mathf.Abs(size.x), Mathf.Abs(size.y)) * 0.5f;
            float c = Mathf.Cos(angle * Mathf.Deg2Rad), sn = Mathf.Sin(angle * Mathf.Deg2Rad);
            Vector2 ax = new Vector2(c, sn) * h.x, ay = new Vector2(-sn, c) * h.y;
            return Polygon(new[] { center - ax - ay, center + ax - ay, center + ax + ay, center - ax + ay }, radius);
        }

        internal void AddOutline(Vector2[] outline)
        {
            if (outline == null || outline.Length == 0) return;
            for (int i = 0; i < outline.Length; i++)
            {
                SegA.Add(outline[i]);
                SegB.Add(outline[(i + 1) % outline.Length]);
            }
            if (outline.Length >= 3) Solids.Add(outline);
        }

        internal IEnumerable<Vector2> Vertices()
        {
            for (int i = 0; i < SegA.Count; i++)
            {
                yield return SegA[i];
                if (SegB[i] != SegA[i]) yield return SegB[i];
            }
        }

        internal bool IsEmpty => SegA.Count == 0;

        internal Bounds WorldBounds(float z)
        {
            if (IsEmpty) return new Bounds(new Vector3(0f, 0f, z), Vector3.zero);
            Vector2 min = SegA[0], max = SegA[0];
            foreach (Vector2 v in Vertices())
            {
                min = Vector2.Min(min, v);
                max = Vector2.Max(max, v);
            }
            Vector2 r = new Vector2(Radius, Radius);
            var b = new Bounds();
            b.SetMinMax(new Vector3(min.x - r.x, min.y - r.y, z), new Vector3(max.x + r.x, max.y + r.y, z));
            return b;
        }

        #endregion

        #region Point tests

        /// <summary>Inside a solid outline (even-odd over all outlines).</summary>
        internal bool InsideSolid(Vector2 p)
        {
            bool inside = false;
            foreach (Vector2[] poly in Solids)
            {
                for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
                {
                    if ((poly[i].y > p.y) != (poly[j].y > p.y)
                        && p.x < (poly[j].x - poly[i].x) * (p.y - poly[i].y) / (poly[j].y - poly[i].y) + poly[i].x)
                    {
                        inside = !inside;
                    }
                }
            }
            return inside;
        }

        /// <summary>Closest point on the segments (the core of the shape, before the radius).</summary>
        internal float CoreDistance(Vector2 p, out Vector2 closest, out int segment)
        {
            float best = float.PositiveInfinity;
            closest = p;
            segment = -1;
            for (int i = 0; i < SegA.Count; i++)
            {
                Vector2 c = ClosestOnSegment(p, SegA[i], SegB[i]);
                float d = (p - c).magnitude;
                if (d < best)
                {
                    best = d;
                    closest = c;
                    segment = i;
                }
            }
            return best;
        }

        internal bool ContainsPoint(Vector2 p)
        {
            if (IsEmpty) return false;
            if (InsideSolid(p)) return true;
            return CoreDistance(p, out _, out _) <= Radius + EPSILON;
        }

        #endregion

        #region Segment maths

        internal static Vector2 ClosestOnSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float len2 = ab.sqrMagnitude;
            if (len2 < EPSILON * EPSILON) return a;
            float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / len2);
            return a + ab * t;
        }

        private static float Cross(Vector2 a, Vector2 b) => a.x * b.y - a.y * b.x;

        internal static bool SegmentsCross(Vector2 a, Vector2 b, Vector2 c, Vector2 d, out Vector2 at)
        {
            at = a;
            Vector2 r = b - a, s = d - c;
            float den = Cross(r, s);
            if (Mathf.Abs(den) < EPSILON * EPSILON) return false;
            float t = Cross(c - a, s) / den;
            float u = Cross(c - a, r) / den;
            if (t < -EPSILON || t > 1f + EPSILON || u < -EPSILON || u > 1f + EPSILON) return false;
            at = a + r * t;
            return true;
        }

        /// <summary>Closest points of two segments; 0 where they cross.</summary>
        internal static float SegmentDistance(Vector2 a, Vector2 b, Vector2 c, Vector2 d, out Vector2 onAB, out Vector2 onCD)
        {
            if (SegmentsCross(a, b, c, d, out Vector2 at))
            {
                onAB = onCD = at;
                return 0f;
            }
            float best = float.PositiveInfinity;
            onAB = a;
            onCD = c;
            Consider(a, c, d, false, ref best, ref onAB, ref onCD);
            Consider(b, c, d, false, ref best, ref onAB, ref onCD);
            Consider(c, a, b, true, ref best, ref onAB, ref onCD);
            Consider(d, a, b, true, ref best, ref onAB, ref onCD);
            return best;
        }

        private static void Consider(Vector2 p, Vector2 s0, Vector2 s1, bool pOnCD, ref float best, ref Vector2 onAB, ref Vector2 onCD)
        {
            Vector2 q = ClosestOnSegment(p, s0, s1);
            float d = (p - q).magnitude;
            if (d >= best) return;
            best = d;
            if (pOnCD)
            {
                onCD = p;
                onAB = q;
            }
            else
            {
                onAB = p;
                onCD = q;
            }
        }

        /// <summary>First time t in [0, maxT] at which the ray o + t*u (u of unit length) reaches the segment a-b inflated by r.</summary>
        internal static bool RayCapsule(Vector2 o, Vector2 u, float maxT, Vector2 a, Vector2 b, float r, out float t, out Vector2 normal)
        {
            t = float.PositiveInfinity;
            normal = Vector2.zero;
            bool hit = false;
            Vector2 ab = b - a;
            bool isPoint = ab.sqrMagnitude < EPSILON * EPSILON;
            if (r <= EPSILON)
            {
                if (isPoint)
                {
                    float tp = Vector2.Dot(a - o, u);
                    if (tp < 0f || tp > maxT || (o + u * tp - a).magnitude > 1E-4f) return false;
                    t = tp;
                    normal = -u;
                    return true;
                }
                if (!RaySegment(o, u, maxT, a, b, out float ts)) return false;
                Vector2 n = new Vector2(-ab.y, ab.x).normalized;
                if (Vector2.Dot(n, u) > 0f) n = -n;
                t = ts;
                normal = n;
                return true;
            }
            if (RayCircle(o, u, maxT, a, r, out float tc, out Vector2 nc))
            {
                hit = true;
                t = tc;
                normal = nc;
            }
            if (!isPoint)
            {
                if (RayCircle(o, u, maxT, b, r, out tc, out nc) && tc < t)
                {
                    hit = true;
                    t = tc;
                    normal = nc;
                }
                Vector2 n = new Vector2(-ab.y, ab.x).normalized;
                for (int side = 0; side < 2; side++)
                {
                    Vector2 off = n * (side == 0 ? r : -r);
                    if (RaySegment(o, u, maxT, a + off, b + off, out float ts) && ts < t)
                    {
                        hit = true;
                        t = ts;
                        normal = side == 0 ? n : -n;
                    }
                }
            }
            return hit;
        }

        private static bool RaySegment(Vector2 o, Vector2 u, float maxT, Vector2 a, Vector2 b, out float t)
        {
            t = 0f;
            Vector2 s = b - a;
            float den = Cross(u, s);
            if (Mathf.Abs(den) < EPSILON * EPSILON) return false;
            t = Cross(a - o, s) / den;
            float v = Cross(a - o, u) / den;
            if (t < -EPSILON || t > maxT || v < -EPSILON || v > 1f + EPSILON) return false;
            t = Mathf.Max(0f, t);
            return true;
        }

        private static bool RayCircle(Vector2 o, Vector2 u, float maxT, Vector2 c, float r, out float t, out Vector2 normal)
        {
            t = 0f;
            normal = Vector2.zero;
            Vector2 m = o - c;
            float b = Vector2.Dot(m, u);
            float cc = m.sqrMagnitude - r * r;
            if (cc > 0f && b > 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            t = Mathf.Max(0f, -b - Mathf.Sqrt(disc));
            if (t > maxT) return false;
            normal = ((o + u * t) - c).normalized;
            return true;
        }

        #endregion

        #region Shape against shape

        internal static bool Overlaps(Shape2D a, Shape2D b)
        {
            if (a.IsEmpty || b.IsEmpty) return false;
            float r = a.Radius + b.Radius;
            for (int i = 0; i < a.SegA.Count; i++)
            {
                for (int j = 0; j < b.SegA.Count; j++)
                {
                    if (SegmentDistance(a.SegA[i], a.SegB[i], b.SegA[j], b.SegB[j], out _, out _) <= r + EPSILON) return true;
                }
            }
            if (a.Solids.Count > 0 && a.InsideSolid(b.SegA[0])) return true;
            if (b.Solids.Count > 0 && b.InsideSolid(a.SegA[0])) return true;
            return false;
        }

        /// <summary>
        /// Distance between two shapes (negative where they overlap), with pointA on a, pointB on b and
        /// pointA = pointB + normal * distance. Overlaps are measured by the deepest vertex of one inside the other.
        /// </summary>
        internal static ColliderDistance2D Distance(Shape2D a, Shape2D b)
        {
            var result = new ColliderDistance2D();
            if (a.IsEmpty || b.IsEmpty) return result;
            result.m_IsValid = true;

            if (!Overlaps(a, b))
            {
                float best = float.PositiveInfinity;
                Vector2 ca = a.SegA[0], cb = b.SegA[0];
                for (int i = 0; i < a.SegA.Count; i++)
                {
                    for (int j = 0; j < b.SegA.Count; j++)
                    {
                        float d = SegmentDistance(a.SegA[i], a.SegB[i], b.SegA[j], b.SegB[j], out Vector2 pa, out Vector2 pb);
                        if (d < best)
                        {
                            best = d;
                            ca = pa;
                            cb = pb;
                        }
                    }
                }
                Vector2 n = (cb - ca).normalized;
                result.m_PointA = ca + n * a.Radius;
                result.m_PointB = cb - n * b.Radius;
                result.m_Distance = best - a.Radius - b.Radius;
                result.m_Normal = -n;
                return result;
            }

            // Overlapped: the deepest vertex of either shape inside the other.
            float depth = float.NegativeInfinity;
            Vector2 pointA = Vector2.zero, pointB = Vector2.zero;
            foreach (Vector2 v in b.Vertices())
            {
                if (Penetration(a, v, b.Radius, out float pen, out Vector2 onA, out Vector2 deep) && pen > depth)
                {
                    depth = pen;
                    pointA = onA;
                    pointB = deep;
                }
            }
            foreach (Vector2 v in a.Vertices())
            {
                if (Penetration(b, v, a.Radius, out float pen, out Vector2 onB, out Vector2 deep) && pen > depth)
                {
                    depth = pen;
                    pointA = deep;
                    pointB = onB;
                }
            }
            if (float.IsNegativeInfinity(depth))
            {
                // Only edges cross: touching at the crossing point.
                for (int i = 0; i < a.SegA.Count && float.IsNegativeInfinity(depth); i++)
                {
                    for (int j = 0; j < b.SegA.Count; j++)
                    {
                        if (SegmentsCross(a.SegA[i], a.SegB[i], b.SegA[j], b.SegB[j], out Vector2 at))
                        {
                            depth = 0f;
                            pointA = pointB = at;
                            Vector2 e = a.SegB[i] - a.SegA[i];
                            result.m_Normal = new Vector2(-e.y, e.x).normalized;
                            break;
                        }
                    }
                }
                if (float.IsNegativeInfinity(depth)) depth = 0f;
                result.m_PointA = pointA;
                result.m_PointB = pointB;
                result.m_Distance = 0f;
                result.m_IsOverlapped = true;
                return result;
            }
            result.m_PointA = pointA;
            result.m_PointB = pointB;
            result.m_Distance = -depth;
            result.m_Normal = depth > EPSILON ? (pointB - pointA) / depth : Vector2.zero;
            result.m_IsOverlapped = true;
            return result;
        }

        /// <summary>
        /// How deep a vertex v (of a shape inflated by vRadius) reaches into shape s: the point on s's surface
        /// that it must move to, and its own deepest point.
        /// </summary>
        private static bool Penetration(Shape2D s, Vector2 v, float vRadius, out float pen, out Vector2 onSurface, out Vector2 deepest)
        {
            pen = 0f;
            onSurface = deepest = v;
            float d = s.CoreDistance(v, out Vector2 c, out int seg);
            if (seg < 0) return false;
            bool inside = s.Solids.Count > 0 && s.InsideSolid(v);
            Vector2 outward;
            if (inside)
            {
                outward = d > EPSILON ? (c - v) / d : SegmentNormal(s, seg);
                pen = d + s.Radius + vRadius;
            }
            else
            {
                if (d >= s.Radius + vRadius) return false;
                outward = d > EPSILON ? (v - c) / d : SegmentNormal(s, seg);
                pen = s.Radius + vRadius - d;
            }
            onSurface = c + outward * s.Radius;
            deepest = v - outward * vRadius;
            return true;
        }

        private static Vector2 SegmentNormal(Shape2D s, int seg)
        {
            Vector2 e = s.SegB[seg] - s.SegA[seg];
            if (e.sqrMagnitude < EPSILON * EPSILON) return Vector2.up;
            return new Vector2(-e.y, e.x).normalized;
        }

        /// <summary>
        /// Sweeps shape a along the unit direction u up to maxT against the still shape b. The hit point and
        /// normal are on b's surface. A shape that starts overlapping hits at 0 with the normal that pushes it out.
        /// </summary>
        internal static bool Cast(Shape2D a, Vector2 u, float maxT, Shape2D b, out float t, out Vector2 point, out Vector2 normal)
        {
            t = 0f;
            point = normal = Vector2.zero;
            if (a.IsEmpty || b.IsEmpty) return false;
            if (Overlaps(a, b))
            {
                ColliderDistance2D d = Distance(b, a);
                point = d.m_PointA;
                normal = d.m_Normal != Vector2.zero ? -d.m_Normal : -u;
                return true;
            }
            if (u == Vector2.zero) return false;
            float r = a.Radius + b.Radius;
            float best = float.PositiveInfinity;
            foreach (Vector2 p in a.Vertices())
            {
                for (int j = 0; j < b.SegA.Count; j++)
                {
                    if (RayCapsule(p, u, maxT, b.SegA[j], b.SegB[j], r, out float tt, out Vector2 n) && tt < best)
                    {
                        best = tt;
                        normal = n;
                        point = p + u * tt - n * a.Radius;
                    }
                }
            }
            foreach (Vector2 q in b.Vertices())
            {
                for (int i = 0; i < a.SegA.Count; i++)
                {
                    if (RayCapsule(q, -u, maxT, a.SegA[i], a.SegB[i], r, out float tt, out Vector2 n) && tt < best)
                    {
                        best = tt;
                        normal = -n;
                        point = q - n * b.Radius;
                    }
                }
            }
            if (float.IsPositiveInfinity(best)) return false;
            t = best;
            return true;
        }

        /// <summary>A ray from o along unit u; a ray that starts inside hits at o with the normal against u.</summary>
        internal static bool Ray(Vector2 o, Vector2 u, float maxT, Shape2D b, out float t, out Vector2 point, out Vector2 normal)
        {
            t = 0f;
            point = o;
            normal = -u;
            if (b.IsEmpty) return false;
            if (b.ContainsPoint(o)) return true;
            if (u == Vector2.zero) return false;
            return Cast(Point(o), u, maxT, b, out t, out point, out normal);
        }

        #endregion
    }
}
