using System;
using UnityEngine;

namespace TelraTia.BBDrift.VFX
{
    /// <summary>
    /// Used to simulate a pulse of electricity through multiple <see cref="Electricity"/> components.
    /// </summary>
    public class ElectricityPulse : MonoBehaviour
    {
        //------------------
        // Exposed Fields
        //------------------------

        #region Exposed Fields

        /// <summary>
        /// The array of Electricity controls to pulse through.
        /// </summary>
        [SerializeField] private Electricity[] m_ElectricityControllers = null;

        #endregion

        //------------------
        // Public Members
        //------------------------

        #region Public Members

        /// <summary>
        /// Controls the scale of a pulse when <see cref="m_PulseEnabled"/> is
        /// set to true.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float m_PulseRatio = 0;

        /// <summary>
        /// Enabled or disables the electric pulse.
        /// </summary>
        [SerializeField] private bool m_PulseEnabled = false;

        /// <summary>
        /// Enabled or disables the electric pulse.
        /// </summary>
        public bool PulseEnabled
        {
            get { return m_PulseEnabled; }
            set { m_PulseEnabled = value; }
        }

        /// <summary>
        /// The applied pulse scale to use along the times once
        /// <see cref="m_PulseEnabled"/> is set to true.
        /// </summary>
        public float PulseRatio
        {
            get { return m_PulseRatio; }
            // Clamped to 0..1, matching the inspector Range attribute.
            set { m_PulseRatio = Mathf.Clamp01(value); }
        }

        #endregion

        //------------------
        // Private Members
        //------------------------

        #region Private Members

        // Cache the last frame's enable state to monitor changes.
        private bool m_LastFrameEnabled = false;

        #endregion

        //------------------
        // MonoBehaviour
        //------------------------

        #region MonoBehaviour Methods

        private void Awake()
        {
            // This pushes the serialized state to the controllers and seeds m_LastFrameEnabled.
            SetEnabled(m_PulseEnabled);
        }

        private void Update()
        {
            // Enable/Disable if the value was changed from the inspector.
            if (m_PulseEnabled != m_LastFrameEnabled)
            {
                // The PulseEnabled setter does not call SetEnabled, so both setter and inspector
                // changes are applied here on the next frame.
                SetEnabled(m_PulseEnabled);
            }

            // If our electricity is available and enabled, update our pulses.
            if (m_PulseEnabled)
            {
                // This overwrites every controller's arc and width multipliers each frame,
                // replacing values set elsewhere.
                UpdateElectricity();
            }
        }

        #endregion


        //------------------
        // Private Methods
        //------------------------

        #region Private Methods

        // Enables or disables the electricity controllers.
        public void SetEnabled(bool enable)
        {
            if (m_ElectricityControllers != null)
            {
                for (int i = 0; i < m_ElectricityControllers.Length; ++i)
                {
                    m_ElectricityControllers[i].SetEnabled(enable);
                }
            }

            m_LastFrameEnabled = enable;
        }

        // Simulates an electricity pulse through all tracked bolts by applying
        // the pulse ratio to each bolt's arc and width multipliers.
        // This is done at the start of each update.
        private void UpdateElectricity()
        {
            if (m_ElectricityControllers != null)
            {
                for (int i = 0; i < m_ElectricityControllers.Length; ++i)
                {
                    // A ratio of 0 gives no arc and zero width; 1 gives the bolt's unscaled
                    // ranges.
                    m_ElectricityControllers[i].SetArcMultiplier(PulseRatio);
                    m_ElectricityControllers[i].SetWidthMultiplier(PulseRatio);
                }
            }
        }
        
        #endregion
    }
}
