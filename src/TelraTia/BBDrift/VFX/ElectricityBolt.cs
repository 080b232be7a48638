using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace TelraTia.BBDrift.VFX
{
    /// <summary>
    /// Creates an animating electric arc.
    /// </summary>
    [RequireComponent(typeof(LineRenderer))]
    public class ElectricityBolt : MonoBehaviour
    {
        /// <summary>
        /// Origin and destination each need a vertex, so the count never drops below 2.
        /// </summary>
        private const int MIN_VERTICES = 2;

        //------------------
        // Exposed Members
        //------------------------

        #region Exposed Members

        /// <summary>
        /// The distance between each vertex on the line renderer.
        /// </summary>
        [SerializeField] private float m_PointDistance = 0.0f;

        /// <summary>
        /// Value used to adjust the amount of arc applied along the line renderer. This is
        /// sampled by random distribution between the specified range. Defining negative
        /// ranges outwards will create a more exaggerated arc.
        /// </summary>
        [Space]
        [SerializeField] private MinMaxFloat m_ArcRange;

        /// <summary>
        /// The width of the line renderer will be multiplied by a refresh value
        /// sampled by random distribution between the specified range.
        /// </summary>
        [Space]
        [SerializeField] private MinMaxFloat m_WidthRange;

        /// <summary>
        /// Defines the max and min values that may be added to each vertex's position.
        /// This is sampled by random distribution on every refresh.
        /// </summary>
        [Space]
        private MinMaxFloat m_PositionOffsetRange;

        #endregion

        //------------------
        // Private Members
        //------------------------

        #region Private Members
        [SerializeField]
        private float m_PointDistanceMultiplier = 1.0f;
        [SerializeField]
        private float m_ArcMultiplier = 1.0f;
        [SerializeField]
        private float m_WidthMultiplier = 1.0f;

        // Cache rate of change values for each refresh
        private Vector3 m_CachedPointOffset = Vector3.zero;
        /// <summary>
        /// The arc offset is sampled once per Refresh, so every vertex bends toward the same side.
        /// </summary>
        private Vector3 m_CachedArcOffset = Vector3.zero;

        // The reference to our line renderer
        private LineRenderer m_LineRenderer = null;

        // The current number of vertices given the origin and destination positions and point distance.
        private int m_NumberOfVertices = 0;

        // The array of positions on the line renderer.
        private Vector3[] m_Points = null;

        // The directions actually used in construction of the line renderer points.
        private Vector3 m_BoltDirection = Vector3.zero;
        /// <summary>
        /// This is perpendicular to the bolt and zero until SetPositions first runs.
        /// </summary>
        private Vector3 m_ArcDirection = Vector3.zero;

        #endregion

        //------------------
        // Public Members
        //------------------------

        #region Public Members

        /// <summary>
        /// The distance between each vertex on the line renderer.
        /// </summary>
        public float PointDistance
        {
            get { return m_PointDistance; }
            set { m_PointDistance = value; }
        }

        /// <summary>
        /// Multiplier applied to the random offset of each vertex.
        /// </summary>
        public float PointDistanceMultiplier
        {
            get { return m_PointDistanceMultiplier; }
            set { m_PointDistanceMultiplier = value; }
        }


        /// <summary>
        /// Value used to adjust the amount of arc applied along the line renderer. This is
        /// multiplied by a refresh value sampled by random distribution between the
        /// specified <see cref="m_ArcRange"/>. Defining negative ranges outwards
        /// will create a more exaggerated arc.
        /// </summary>
        public float ArcMultiplier
        {
            get { return m_ArcMultiplier; }
            set { m_ArcMultiplier = value; }
        }

        /// <summary>
        /// The width of the line renderer will be multiplied by this value and a
        /// random refresh value sampled by random distribution between the
        /// specified <see cref="m_WidthRange"/>.
        /// </summary>
        public float WidthMultiplier
        {
            get { return m_WidthMultiplier; }
            set { m_WidthMultiplier = value; }
        }

        #endregion

        //------------------
        // Private Helpers
        //------------------------

        #region Private Helpers

        // The origin of the line renderer: position of the first vertex
        private Vector3 Origin
        {
            // Returns zero while there are no points.
            get { return (m_Points != null && m_Points.Length > 0) ? m_Points[0] : Vector3.zero; }
            set { if (m_Points != null && m_Points.Length > 0) { m_Points[0] = value; } }
        }

        // The destination of the line renderer: position of the last vertex
        private Vector3 Destination
        {
            // Reads the last point only while the array size matches the vertex count, which
            // SetNumberOfVertices ensures.
            get { return (m_Points != null && m_Points.Length == m_NumberOfVertices) ? m_Points[m_NumberOfVertices - 1] : Vector3.zero; }
            set { if (m_Points != null && m_Points.Length > 1) { m_Points[m_Points.Length - 1] = value; } }
        }

        // Our attached Line Renderer
        private LineRenderer LineRenderer
        {
            get
            {
                // The component is fetched lazily, so SetEnabled and SetPositions work even if
                // they run before Awake.
                if (m_LineRenderer == null)
                {
                    m_LineRenderer = GetComponent<LineRenderer>();
                    if (m_LineRenderer == null)
                    {
                        Debug.LogError("LineRenderer is null in ElectricityBolt.cs");
                    }
                }
                return m_LineRenderer;
            }
        }

        #endregion

        //-----------------------
        // MonoBehaviour Methods
        //------------------------

        #region MonoBehaviour Methods

        private void Awake()
        {
            m_LineRenderer = GetComponent<LineRenderer>();
            // The line stays hidden until an owner enables it.
            SetEnabled(false);
        }

        #endregion

        //------------------
        // Public Methods
        //------------------------

        #region Public Methods

        // Toggles the render of the line renderer by
        // enabling and disabling the attached LineRenderer component.
        public void SetEnabled(bool enabled)
        {
            LineRenderer.enabled = enabled;
        }

        /// <summary>
        /// Recalculates the points on the <see cref="LineRenderer"/> by 
        /// simulating an electric arc.
        /// </summary>
        public void Refresh()
        {
            // SetPositions must run first, because it sizes m_Points and sets the directions used
            // here.
            m_CachedArcOffset = m_ArcDirection * m_ArcRange.GetRandomValue();

            // Step over each vertex except the origin and destination.
            for (int i = 1; i < m_NumberOfVertices - 1; ++i)
            {
                // Apply the point distance to the direction of the bolt
                m_CachedPointOffset = (i * m_PointDistance) * m_BoltDirection.normalized;
                // Each interior point is rebuilt from Origin on every refresh and never from its
                // previous position. The exact spacing leaves any remainder in the final gap.
                m_Points[i] = Origin + m_CachedPointOffset;

                // Add the refreshed offset to the point
                m_Points[i].x += m_PositionOffsetRange.GetRandomValue() * m_PointDistanceMultiplier;
                // x and y each get an independent sample within plus or minus PointDistance/2,
                // scaled by the multiplier. z stays on the straight line.
                m_Points[i].y += m_PositionOffsetRange.GetRandomValue() * m_PointDistanceMultiplier;

                // Apply the arc offset to the point
                float arcRatio = GetArcRatio(i / (float)(m_NumberOfVertices - 1)) * m_ArcMultiplier;
                // The arc ratio is zero at both ends, so the offset leaves origin and destination
                // fixed.
                m_Points[i] += m_CachedArcOffset * arcRatio;
            }

            // Update the renderer positions and width
            LineRenderer.SetPositions(m_Points);
            // Width is resampled on every refresh, so the thickness flickers.
            LineRenderer.widthMultiplier = m_WidthRange.GetRandomValue() * m_WidthMultiplier;
        }

        /// <summary>
        /// Sets the origin and destination of the bolt given <see cref="Transform"/> anchors.
        /// </summary>
        /// <param name="originAnchor">The anchor to use as the bolt's origin point.</param>
        /// <param name="destinationAnchor">The anchor to use as the bolt's destination point.</param>
        /// <param name="space">The space to use when applying the positions.</param>
        public void SetPositions(Transform originAnchor, Transform destinationAnchor, Space space = Space.World)
        {
            if (space == Space.World)
            {
                // World space reads the anchors' position; any other space reads localPosition.
                SetPositions(originAnchor.position, destinationAnchor.position, space);
            }
            else
            {
                SetPositions(originAnchor.localPosition, destinationAnchor.localPosition, space);
            }
        }


        /// <summary>
        /// Sets the origin and destination positions of the bolt. If different
        /// anchors should be used as the origin and destination, the positions
        /// should be adjusted before using the overload method taking
        /// anchors (<see cref="SetPositions(Transform, Transform, Space)"/>).
        /// </summary>
        /// <param name="origin">The position in space to use as the ray's origin.</param>
        /// <param name="destination">The position in space to use as the ray's destination.</param>
        /// <param name="space">The space to use when applying the positions.</param>
        public void SetPositions(Vector3 origin, Vector3 destination, Space space = Space.World)
        {
            // Apply the render space
            bool useWorldSpace = space == Space.World;
            // The renderer flag is written only when it changes.
            if (LineRenderer.useWorldSpace != useWorldSpace)
            {
                LineRenderer.useWorldSpace = useWorldSpace;
            }

            // Calculate the bolt and arc directions
            m_BoltDirection = destination - origin;
            // The cross product with Vector3.forward keeps the arc in the XY plane. A bolt
            // parallel to the z axis gets a zero direction and no arc.
            m_ArcDirection = Vector3.Cross(m_BoltDirection, Vector3.forward).normalized;
            // Jitter is plus or minus half the point distance. For example, 0.4 gives a range of
            // -0.2 to 0.2, and 0 gives no jitter.
            m_PositionOffsetRange.Min = -m_PointDistance / 2f;
            m_PositionOffsetRange.Max = m_PointDistance / 2f;

            // Calculate the point count from the point distance and bolt direction
            SetNumberOfVertices();

            // Apply the positions
            Origin = origin;
            // Set after resizing so both ends land in the new array.
            Destination = destination;

            // Refresh immediately when moving the bolt to show the line in its new location
            Refresh();
        }

        #endregion

        //------------------
        // Private Helpers
        //------------------------

        #region Private Helpers

        // Calculates the number of vertices to use on the line renderer.
        private void SetNumberOfVertices()
        {
            m_NumberOfVertices = MIN_VERTICES;
            if (m_PointDistance > 0)
            {
                // For example, a length of 2.2 with a distance of 0.5 gives floor(4.4) = 4
                // vertices. A distance of zero or less keeps 2, which draws a straight line.
                m_NumberOfVertices = Mathf.FloorToInt(m_BoltDirection.magnitude / m_PointDistance);
            }
            m_NumberOfVertices = Mathf.Max(m_NumberOfVertices, MIN_VERTICES);

            // When the point count changes, reset the cache and inform the line renderer.
            if (m_Points == null || m_Points.Length != m_NumberOfVertices)
            {
                // Copy the current points over for smoother path transitions
                Vector3[] newPoints = new Vector3[m_NumberOfVertices];
                if (m_Points != null)
                {
                    // New slots start at zero. Refresh overwrites every interior index, and the
                    // ends are set by the caller.
                    Array.Copy(m_Points, newPoints, Mathf.Min(m_Points.Length, newPoints.Length));
                }

              // Set the new points array
              m_Points = newPoints;
              // Kept equal to the array length so SetPositions covers every vertex.
              LineRenderer.positionCount = m_NumberOfVertices;
            }

        }

        // Gets the multiplier to apply to the arc positions. A ratio value of 0 returns
        // no arc and a ratio value of 1 returns max arc.
        private static float GetArcRatio(float pointRatio)
        {
            // This equals 2p(1-p). It is 0 at p = 0 and p = 1 and peaks at 0.5 when p = 0.5; p =
            // 0.25 gives 0.375.
            return (-4f * (pointRatio * pointRatio) + 4f * (pointRatio)) / 2f;
        }

        #endregion
    }

}
