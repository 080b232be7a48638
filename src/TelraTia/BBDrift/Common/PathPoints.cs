using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift.Common
{
    /// <summary>
    /// A path sampled into a polyline: points and unit directions in the space of <see cref="Parent"/>
    /// (world space when it has none), its length, and copies of it offset to the side.
    /// </summary>
    public class PathPoints
    {
        #region Fields

        private readonly List<Vector2> m_LocalPoints;
        private readonly List<Vector2> m_LocalDirections;
        private readonly float m_Length;

        #endregion

        #region Properties

        /// <summary>
        /// The transform the points are relative to.
        /// </summary>
        public Transform Parent { get; set; }

        public List<Vector2> LocalPoints
        {
            get { return m_LocalPoints; }
        }

        public List<Vector3> WorldPoints
        {
            get
            {
                var points = new List<Vector3>(m_LocalPoints.Count);
                for (int i = 0; i < m_LocalPoints.Count; i++)
                {
                    Vector3 point = m_LocalPoints[i];
                    points.Add(Parent != null ? Parent.TransformPoint(point) : point);
                }

                return points;
            }
        }

        public List<Vector3> WorldDirections
        {
            get
            {
                var directions = new List<Vector3>(m_LocalDirections.Count);
                for (int i = 0; i < m_LocalDirections.Count; i++)
                {
                    Vector3 direction = m_LocalDirections[i];
                    directions.Add(Parent != null ? Parent.TransformDirection(direction) : direction);
                }

                return directions;
            }
        }

        /// <summary>
        /// The length of the polyline.
        /// </summary>
        public float Length
        {
            get { return m_Length; }
        }

        #endregion

        #region Constructors

        /// <param name="localPoints">The points in order.</param>
        /// <param name="localDirections">The unit direction of the path at each point.</param>
        public PathPoints(List<Vector2> localPoints, List<Vector2> localDirections)
        {
            m_LocalPoints = localPoints;
            m_LocalDirections = localDirections;

            for (int i = 1; i < m_LocalPoints.Count; i++)
            {
                m_Length += Vector2.Distance(m_LocalPoints[i - 1], m_LocalPoints[i]);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// A copy of the path moved sideways in world space, to the right for a positive offset; the copy is in
        /// world space (no parent).
        /// </summary>
        public PathPoints GetOffsetPath(float offset)
        {
            List<Vector3> worldPoints = WorldPoints;
            List<Vector3> worldDirections = WorldDirections;

            var points = new List<Vector2>(worldPoints.Count);
            var directions = new List<Vector2>(worldDirections.Count);
            for (int i = 0; i < worldPoints.Count; i++)
            {
                Vector2 direction = ((Vector2)worldDirections[i]).normalized;
                points.Add((Vector2)worldPoints[i] + Right(direction) * offset);
                directions.Add(direction);
            }

            return new PathPoints(points, directions);
        }

        /// <summary>
        /// A copy of the path moved sideways in its own space, to the right for a positive offset; the copy
        /// keeps the parent.
        /// </summary>
        public PathPoints GetLocalOffsetPath(float offset)
        {
            var points = new List<Vector2>(m_LocalPoints.Count);
            for (int i = 0; i < m_LocalPoints.Count; i++)
            {
                points.Add(m_LocalPoints[i] + Right(m_LocalDirections[i]) * offset);
            }

            return new PathPoints(points, new List<Vector2>(m_LocalDirections)) { Parent = Parent };
        }

        /// <summary>
        /// The local direction of the path at the given distance from its start (clamped to the path).
        /// </summary>
        public Vector3 GetDirectionOnPath(float distance)
        {
            float travelled = 0f;
            for (int i = 1; i < m_LocalPoints.Count; i++)
            {
                float segment = Vector2.Distance(m_LocalPoints[i - 1], m_LocalPoints[i]);
                if (travelled + segment >= distance)
                {
                    float ratio = segment > 0f ? Mathf.Clamp01((distance - travelled) / segment) : 0f;
                    return Vector2.Lerp(m_LocalDirections[i - 1], m_LocalDirections[i], ratio).normalized;
                }

                travelled += segment;
            }

            return m_LocalDirections[m_LocalDirections.Count - 1];
        }

        #endregion

        #region Private Methods

        private static Vector2 Right(Vector2 direction)
        {
            return new Vector2(direction.y, -direction.x);
        }

        #endregion
    }
}
