/*
 * Drives the "_Multiplier" float on the shared materials of the listed renderers with a sine pulse
 * fed into m_MultiplyRange. It uses unscaled time and never checks PauseManager, so it keeps
 * running when the time scale is 0. Each change of IsEnabled resets the timer and writes
 * m_DisabledMultiply first.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace TelraTia.BBDrift.Utilities.Animations
{
	public class PulseMultiply : MonoBehaviour
	{
        /// <summary>
        /// Written on shared materials, so every object using those materials pulses together.
        /// </summary>
        const string MULTIPLY_PROPERTY = "_Multiplier";

		[Header("Optim")]
		[SerializeField]
		private bool m_PlayOnAwake = false;

        [SerializeField]
        private float m_DisabledMultiply = 1f;

		[Header("Color Multiply")]
		[SerializeField]
		private Renderer[] m_Renderers;

		[SerializeField]
		private MinMaxFloat m_MultiplyRange;

		[Header("Speed")]
		[FormerlySerializedAs("m_Speed")]
		[SerializeField]
		private float m_Speed = 1f;

        protected float m_Timer = 0f;
        protected bool m_IsEnabled = false;

        public virtual bool IsEnabled
        {
            get { return (m_IsEnabled); }
            set
            {
                if (value != m_IsEnabled)
                {
                    m_IsEnabled = value;

                    m_Timer = 0f;

                    // Both enabling and disabling write the disabled value; after an enable, the
                    // next Update overwrites it with the pulse.
                    UpdateColorMultiply(m_DisabledMultiply);
                }
            }
        }

        void Awake()
        {
            // m_IsEnabled starts false, so with PlayOnAwake off this is a no-op and
            // m_DisabledMultiply is not written.
            IsEnabled = m_PlayOnAwake;
        }
        void Update()
        {
            if(m_IsEnabled)
            {
                UpdatePulse();
            }
        }

        protected virtual void UpdatePulse()
        {
            // Shifted by -PI/2, so at timer 0 sin gives -1 and pingPong is 0; it reaches 1 at
            // timer PI.
            float pingPong = (1f + Mathf.Sin(m_Timer - 0.5f * Mathf.PI)) * 0.5f;
            UpdateColorMultiply(m_MultiplyRange.Lerp(pingPong));

            // The timer advances after the value is applied, so the first frame uses timer 0.
            float deltaTime = Time.unscaledDeltaTime;
            m_Timer += deltaTime * m_Speed;
        }

        void UpdateColorMultiply(float value)
        {
            if(m_Renderers != null)
            {
                for(int i = 0; i < m_Renderers.Length; ++i)
                {
                    if(m_Renderers[i] != null)
                    {
                        // Skips SetFloat when the material already holds the value.
                        if (m_Renderers[i].sharedMaterial.GetFloat(MULTIPLY_PROPERTY) != value)
                        {
                            m_Renderers[i].sharedMaterial.SetFloat(MULTIPLY_PROPERTY, value);
                        }
                    }
                }
            }
        }
	}
}
