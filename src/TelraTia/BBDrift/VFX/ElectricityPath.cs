using UnityEngine;
using UnityEngine.Rendering;

namespace TelraTia.BBDrift.VFX
{
    /// <summary>
    /// Creates an animating electric arc.
    /// </summary>
    public class ElectricityPath : PathFollower
    {
        //------------------
        // Exposed Fields
        //------------------------

        #region Exposed Fields

        [Header("Electricity Parameters")]
        /// <summary>
        /// The <see cref="Electricity"/> to use when establishing the bolt.
        /// The bolt will be rendered and will its Origin and Destination anchor
        /// points will be updated with <see cref="m_ForwardPoint"/> and <see cref="m_RearPoint"/>
        /// on each update until disabled.
        /// </summary>
        [SerializeField] private Electricity m_Electricity = null;

        /// <summary>
        /// The distance between individual bolts. On each update, the bolt
        /// will use <see cref="MinMaxFloat.Lerp(float)"/> to determine the
        /// distance based on the distance between the two anchor points in
        /// respect to the target length.
        /// </summary>
        [SerializeField] private MinMaxFloat m_BoltPointDistanceRange;

        /// <summary>
        /// An optional line renderer to use as a glow component for the bolt.
        /// Positions, widths, and color are all updated on each frame.
        /// </summary>
        [Space]
        [SerializeField] private LineRenderer m_GlowRenderer = null;

        /// <summary>
        /// The distance range to fade between when using <see cref="m_GlowRenderer"/>.
        /// This range is used to determine if the bolt should be visible base on the distance
        /// between the two anchor points and the color of the renderer.
        /// </summary>
        [SerializeField] private float m_GlowFadeDistance = 0;

        /// <summary>
        /// Used to determine the width of the line renderer based on the distance between
        /// the two anchor points using <see cref="MinMaxFloat.Lerp(float)"/> with the
        /// distance ratio mapped to the range between zero and the target length.
        /// </summary>
        [SerializeField] private MinMaxFloat m_GlowWidthRange;

        /// <summary>
        /// Added to both glow points and not to the bolt.
        /// </summary>
        [SerializeField] private Vector3 m_GlowOffset = Vector3.zero;

        /// <summary>
        /// If set to true, the electricity will be enabled by default when started.
        /// </summary>
        [SerializeField] private bool m_EnableOnStart = false;

        #endregion

        //------------------
        // Private Fields
        //------------------------

        #region Private Fields

        // The glow rendering positions.
        private Vector3[] m_GlowPoints = new Vector3[2];

        // The starting color of the glow line renderer.
        private Color m_GlowColor = Color.white;

        #endregion

        //-----------------------
        // MonoBehaviour Methods
        //------------------------

        #region MonoBehaviour Methods

        private void Awake()
        {
            // m_IsEnabled is still false here, so this changes nothing, which is why the glow is
            // hidden explicitly below.
            SetEnabled(false);
            if (m_GlowRenderer != null)
            {
                m_GlowRenderer.enabled = false;
            }
            // m_Electricity must be assigned, or this throws.
            m_Electricity.RefreshPositionsOnUpdate = true;
        }

        private void Start()
        {
            if (m_EnableOnStart)
            {
                // Done in Start so every Awake, including the Electricity's, has already run.
                SetEnabled(true);
            }
        }

        private void Update()
        {
            if (m_IsEnabled)
            {
                UpdateBolt();
                UpdateGlow();
            }
        }

        #endregion

        //------------------
        // Public Methods
        //------------------------

        #region Public Methods

        // Sets whether or not to actively render the electricity and simulate the path.
        public override void SetEnabled(bool enable)
        {
			// The check must run before base.SetEnabled, because that call flips m_IsEnabled.
			if(m_IsEnabled != enable) 
			{
				m_Electricity.SetEnabled (enable);

				if (m_GlowRenderer != null) 
				{
					m_GlowRenderer.enabled = enable;
				}	
			}

            // Forward to PathFollower and enable forwarding points.
            base.SetEnabled(enable);
        }

        #endregion

        //------------------
        // Private Helpers
        //------------------------

        #region Private Helpers

        // Updates the <see cref="Electricity"/> setting the
        // bolt distance, arc, and width multipliers, as well as the bolts position
        // based on the forward and rear anchors.
        private void UpdateBolt()
        {
            float dist = Vector3.Distance(m_ForwardPoint.position, m_RearPoint.position);
            // m_TargetLength must be non-zero. For example, a distance of 1 against a target of 2
            // gives 0.5, which is used for the point-distance lerp and both multipliers.
            float distRatio = dist / m_TargetLength;

            // Update the electricity simulation parameters
            m_Electricity.SetPointDistance(m_BoltPointDistanceRange.Lerp(distRatio));
            m_Electricity.SetArcMultiplier(distRatio);
            m_Electricity.SetWidthMultiplier(distRatio);
            // The rear anchor is the bolt origin and the forward anchor its destination.
            // Electricity applies these in its own simulation space.
            m_Electricity.SetPositions(m_RearPoint.position, m_ForwardPoint.position);
        }

        // Updates the <see cref="m_GlowRenderer"/> positions, color, and widths
        // based on the forward and rear anchors.
        private void UpdateGlow()
        {
            if (m_GlowRenderer != null)
            {
                float dist = Vector3.Distance(m_ForwardPoint.position, m_RearPoint.position);

                // Apply the positions, adding the glow offset and matching the anchors
                m_GlowPoints[0] = m_ForwardPoint.position + m_GlowOffset;
                m_GlowPoints[1] = m_RearPoint.position + m_GlowOffset;
                m_GlowRenderer.SetPositions(m_GlowPoints);

                // Set the color's alpha from the distance between the anchors
                m_GlowColor.a = m_GlowFadeDistance > 0 ? dist / m_GlowFadeDistance : 1f;
                m_GlowRenderer.startColor = m_GlowColor;
                m_GlowRenderer.endColor = m_GlowColor;
                m_GlowRenderer.widthMultiplier = m_GlowWidthRange.Lerp(m_GlowFadeDistance > 0 ? dist / m_GlowFadeDistance : 1f);
            }
        }

        #endregion
    }
}
