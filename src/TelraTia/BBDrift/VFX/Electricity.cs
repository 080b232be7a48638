using UnityEngine;
using UnityEngine.Rendering;

namespace TelraTia.BBDrift.VFX
{
    /// <summary>
    /// The top-level script for creating, simulating, and rendering a moving arc.
    /// </summary>
    public class Electricity : MonoBehaviour
    {
        // -------------------
        // Exposed Properties
        //------------------------

        #region Exposed Properties

        // Initialization.
        /// <summary>
        /// If set to true at start, this will automatically initialize all bolts and start them refreshing.
        /// </summary>
        [SerializeField] private bool m_EnableOnAwake = false;

        // Bolts.
        /// <summary>
        /// All the bolts managed by this arc.
        /// </summary>
        [Space]
        [SerializeField] private ElectricityBolt[] m_Bolts = null;

        // Anchors.
        /// <summary>
        /// Optional origin to use as a bolt anchor. When set, <see cref="ElectricityBolt.SetPositions(Transform, Transform, Space)"/>
        /// must be called at least once for the Bolts to be properly placed.
        /// </summary>
        [Space]
        [SerializeField] private Transform m_Origin = null;

        /// <summary>
        /// Optional destination to use as a bolt anchor. When set, <see cref="ElectricityBolt.SetPositions(Transform, Transform, Space)"/>
        /// must be called at least once for the Bolts to be properly placed.
        /// </summary>
        [SerializeField] private Transform m_Destination = null;

        // Refresh Properties.
        /// <summary>
        /// The time between <see cref="Bolts"/> refreshes. The value is sampled on start and after
        /// each refresh using a uniform distribution between the specified range.
        /// </summary>
        [Space]
        [SerializeField] private MinMaxFloat m_RefreshRate;

        /// <summary>
        /// Anchor and bolt positions are read and written in this space. Self uses localPosition
        /// and World uses position.
        /// </summary>
        [Space]
        [SerializeField] private Space m_SimulationSpace = Space.World;

        // Other.
        /// <summary>
        /// If set to true, the <see cref="Bolts"/> will refresh their position automatically
        /// with a call to <see cref="ElectricityBolt.SetPositions(Transform, Transform, Space)"/> using the
        /// specified <see cref="m_Origin"/> and <see cref="m_Destination"/> anchors.
        /// </summary>
        [Space]
        [SerializeField] private bool m_RefreshPositionsOnUpdate = false;

        // When true, positions use unity's time.deltaTime, otherwise they use
        //     unit's time.unscaledDeltaTime.
        [SerializeField] private bool m_UseScaledTime = true;

        #endregion

        //------------------
        // Private Members
        //------------------------

        #region Private Members
        // The last keeper of the current time since the last refresh.
        private float m_CurrentTime = 0f;

        // The next time to refresh all bolts.
        private float m_NextRefresh = -1f;

        // The current enabled state of the arc.
        private bool m_IsEnabled = false;

        // Delay real enable until next frame to prevent issues with positions,
        // materials, etc. not being fully constructed
        [SerializeField]
        private bool m_EnableOnNextUpdate = false;

        #endregion

        //------------------
        // Public Interface
        //------------------------

        #region Public Interface

        /// <summary>
        /// The <see cref="ElectricityBolt"/>s of this arc.
        /// </summary>
        public ElectricityBolt[] Bolts
        {
            get { return m_Bolts; }
        }

        /// <summary>
        /// If set to true, the bolts will refresh their positions on <see cref="Update"/>
        /// using the <see cref="m_Origin"/> and <see cref="m_Destination"/> anchors.
        /// </summary>
        public bool RefreshPositionsOnUpdate
        {
            get { return m_RefreshPositionsOnUpdate; }
            set { m_RefreshPositionsOnUpdate = value; }
        }

        #endregion

        //------------------
        // Private Helpers
        //------------------------

        #region Private Helpers

        // Depending on our settings, either returns unity's time.deltaTime or
        //     unit's time.unscaledDeltaTime.
            private float DeltaTime {
            // With unscaled time, refreshes continue while Time.timeScale is zero.
            get { return m_UseScaledTime ? Time.deltaTime : Time.unscaledDeltaTime; }
        }

        #endregion

        //-----------------------
        // MonoBehaviour Methods
        //------------------------

        #region MonoBehaviour Methods

        private void Awake()
        {
            // Awake only records the request. The first Update applies it through SetEnabled, so
            // no bolt is refreshed during Awake.
            m_EnableOnNextUpdate = m_EnableOnAwake;
        }

        private void Update()
        {
            // This also applies runtime inspector edits to the serialized flag. SetEnabled copies
            // the new state into both fields, so this fires once per change.
            if (m_EnableOnNextUpdate != m_IsEnabled)
            {
                SetEnabled(m_EnableOnNextUpdate);
            }

            if (m_IsEnabled)
            {
                m_CurrentTime += DeltaTime;
                // m_NextRefresh starts at -1, so the first enabled frame refreshes at once. With a
                // sampled 0.08 s at 60 fps, the next refresh comes about 5 frames later.
                if (m_CurrentTime >= m_NextRefresh)
                {
                    RefreshBolts(m_RefreshPositionsOnUpdate);
                    // The counter is reset to zero rather than reduced by the interval, so time
                    // beyond the threshold is dropped.
                    m_CurrentTime = 0;
                    m_NextRefresh = m_RefreshRate.GetRandomValue();
                }
            }
        }

        #endregion

        //------------------
        // Public Methods
        //------------------------

        #region Public Methods

        /// <summary>
        /// Enables or disables this arc and its bolts.
        /// </summary>
        /// <param name="enabled">If true, the arc and its bolts are enabled and start
        /// automatically refreshing. If false, the arc and its bolts are disabled.</param>
        public void SetEnabled(bool enabled)
        {
            if (m_IsEnabled != enabled)
            {
                // If enabling, refresh the bolts immediately
                if (enabled)
                {
                    // Enabling always re-reads the anchors, whatever RefreshPositionsOnUpdate
                    // says.
                    RefreshBolts(true);
                }
                // If disabling, reset all private counters
                else
                {
                    m_CurrentTime = 0;
                }

                m_IsEnabled = enabled;
                // This keeps the deferred flag in step with the real state, so the next Update
                // does not undo a direct call.
                m_EnableOnNextUpdate = enabled;
                // The bolts are shown after their refresh, so they first appear with fresh points.
                EnableBolts(enabled);
            }
        }

        /// <summary>
        /// Sets the origin and destination positions of the arc.
        /// </summary>
        /// <param name="origin">The position of the arc's origin in worldspace.</param>
        /// <param name="destination">The position of the arc's destination in worldspace.</param>
        public void SetPositions(Vector3 origin, Vector3 destination)
        {
            // The values are applied in m_SimulationSpace, so with Space.Self they are local
            // positions. A null anchor is left unmoved.
            SetTransformPosition(m_Origin, origin, m_SimulationSpace);
            SetTransformPosition(m_Destination, destination, m_SimulationSpace);

            // Refresh the bolt positions
            if (m_Bolts != null)
            {
                for (int i = 0; i < m_Bolts.Length; ++i)
                {
                    // Each bolt recomputes its vertex count and refreshes at once inside this
                    // call.
                    m_Bolts[i].SetPositions(m_Origin, m_Destination, m_SimulationSpace);
                }
            }
        }

        /// <summary>
        /// Sets the distance in unit space between each vertex on each bolt.
        /// </summary>
        /// <param name="distance">The new distance to use for this bolt.</param>
        public void SetPointDistance(float distance)
        {
            if (m_Bolts != null)
            {
                for (int i = 0; i < m_Bolts.Length; ++i)
                {
                    // Spacing takes effect on the next Refresh. The vertex count and jitter range
                    // change only on the bolt's next SetPositions.
                    m_Bolts[i].PointDistance = distance;
                }
            }
        }

        /// <summary>
        /// Sets the distance multiplier between each vertex on the bolt.
        /// </summary>
        /// <param name="multiplier">The new distance multiplier to use.</param>
        public void SetPointDistanceMultiplier(float multiplier)
        {
            if (m_Bolts != null)
            {
                for (int i = 0; i < m_Bolts.Length; ++i)
                {
                    // Stored only; it takes effect on each bolt's next Refresh.
                    m_Bolts[i].PointDistanceMultiplier = multiplier;
                }
            }
        }

        /// <summary>
        /// Sets the arc multiplier to provide a multiplier on the arc at the end of each render.
        /// </summary>
        /// <param name="multiplier">The new arc multiplier to use.</param>
        public void SetArcMultiplier(float multiplier)
        {
            if (m_Bolts != null)
            {
                for (int i = 0; i < m_Bolts.Length; ++i)
                {
                    // Stored only; it takes effect on each bolt's next Refresh.
                    m_Bolts[i].ArcMultiplier = multiplier;
                }
            }
        }

        /// <summary>
        /// Sets the width multiplier to change the width,/dimensions of the render
        /// @params multiplier: new multiplier to use.
        /// </summary>
        /// <param name="multiplier">The new width multiplier to use.</param>
        public void SetWidthMultiplier(float multiplier)
        {
            if (m_Bolts != null)
            {
                for (int i = 0; i < m_Bolts.Length; ++i)
                {
                    // Stored only; it takes effect on each bolt's next Refresh.
                    m_Bolts[i].WidthMultiplier = multiplier;
                }
            }
        }

        #endregion

        //------------------
        // Private Helpers
        //------------------------

        #region Private Helpers

        // Refreshes all bolts
        private void RefreshBolts(bool updatePositions = false)
        {
            if (m_Bolts != null)
            {
                for (int i = 0; i < m_Bolts.Length; ++i)
                {
                    // Update passes RefreshPositionsOnUpdate here, and SetEnabled(true) passes
                    // true.
                    if (updatePositions)
                    {
                        m_Bolts[i].SetPositions(m_Origin, m_Destination, m_SimulationSpace);
                    }
                    m_Bolts[i].Refresh();
                }
            }
        }

        // Enables or disables all enabled bolts
        private void EnableBolts(bool enable)
        {
            if (m_Bolts != null)
            {
                for (int i = 0; i < m_Bolts.Length; ++i)
                {
                    m_Bolts[i].SetEnabled(enable);
                }
            }
        }

        // Sets the transform's position to the position by the specified local or global space
        private static void SetTransformPosition(Transform refTransform, Vector3 position, Space space)
        {
            if (refTransform != null)
            {
                if (space == Space.Self)
                {
                    refTransform.localPosition = position;
                }
                else if (space == Space.World)
                {
                    refTransform.position = position;
                }
            }
        }

        #endregion
    }
}
