using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift.Common
{
    /// <summary>
    /// Bakes a Bezier curve into a <see cref="PathPoints"/> polyline.
    /// </summary>
    public static class OptimizedBezierPath
    {
        private const int DEFAULT_SEGMENTS = 30;

        /// <summary>
        /// Samples the Bezier curve of the control points (a cubic for four) at segments + 1 evenly spaced
        /// parameters, from the first control point to the last, with the curve's direction at each sample.
        /// </summary>
        public static PathPoints GetPath(Vector2[] controlPoints, int segments = DEFAULT_SEGMENTS)
        {
            var points = new List<Vector2>(segments + 1);
            var directions = new List<Vector2>(segments + 1);
            Vector2[] work = new Vector2[controlPoints.Length];

            for (int i = 0; i <= segments; i++)
            {
                Vector2 tangent;
                points.Add(Evaluate(controlPoints, (float)i / segments, work, out tangent));
                directions.Add(tangent.normalized);
            }

            // Where the curve stalls (a control point repeated at an end) its tangent vanishes: use the chord.
            for (int i = 0; i < directions.Count; i++)
            {
                if (directions[i] == Vector2.zero)
                {
                    directions[i] = (points[Mathf.Min(i + 1, points.Count - 1)] - points[Mathf.Max(i - 1, 0)]).normalized;
                }
            }

            return new PathPoints(points, directions);
        }

        /// <summary>
        /// De Casteljau's evaluation of the curve at t, in the given work buffer; the tangent is the difference
        /// of the last two intermediate points.
        /// </summary>
        private static Vector2 Evaluate(Vector2[] controlPoints, float t, Vector2[] work, out Vector2 tangent)
        {
            controlPoints.CopyTo(work, 0);
            tangent = Vector2.zero;

            for (int level = work.Length - 1; level > 0; level--)
            {
                if (level == 1)
                {
                    tangent = work[1] - work[0];
                }

                for (int i = 0; i < level; i++)
                {
                    work[i] = Vector2.Lerp(work[i], work[i + 1], t);
                }
            }

            return work[0];
        }
    }
}
