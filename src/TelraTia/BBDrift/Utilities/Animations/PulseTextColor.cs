/*
 * Pulses the color of this object's own Renderer between its starting material color and
 * m_LerpToColor, with the blend ratio following a sine wave between MinRatio and MaxRatio. With
 * PlayOnAwake set, Awake calls Initialize and then either turns the pulse on at once or arms a
 * BBDriftTimer that calls TurnOn after m_StartDelay. Without PlayOnAwake, Initialize must be
 * called before enabling, since UpdateColor does nothing until the renderer is cached.
 */
using UnityEngine;
using TelraTia.BBDrift.Common;

namespace TelraTia.BBDrift.Utilities.Animations
{
    public class PulseTextColor : MonoBehaviour
    {
        [Header("Optim")]
        [SerializeField]
        protected bool m_PlayOnAwake = false;

        [SerializeField]
        protected bool m_UseSharedMaterial = false;

        [Header("Color")]
        [SerializeField]
        protected Color m_LerpToColor = Color.white;

        [SerializeField]
        protected float m_MinRatio = 0f;
        [SerializeField]
        protected float m_MaxRatio = 1f;

        [Header("Speed & Time")]
        [SerializeField]
        protected float m_Speed = 1f;

        [Tooltip("The offset of 2PI to start the sine wave.")]
        [SerializeField]
        [Range(0f,1f)]
        protected float m_TimeOffset = 0f;

        [SerializeField]
        protected float m_StartDelay = 0f;

        protected Color m_StartingColor = Color.white;

        protected Renderer m_Renderer;
        /// <summary>
        /// Ticked in Update; Initialize arms it and sets TurnOn as its m_OnDone callback only when
        /// m_StartDelay is positive.
        /// </summary>
        protected BBDriftTimer m_StartTimer = new BBDriftTimer(0f, true);
        protected float m_Timer = 0f;
        protected bool m_IsEnabled = false;
        protected bool m_IsPaused = false;

        public virtual bool IsEnabled
        {
            get { return (m_IsEnabled); }
            set
            {
                // Only a false-to-true change restarts the timer and applies a step; disabling
                // leaves the color where it stopped.
                if(value && value != m_IsEnabled)
                {
                    m_Timer = 0f;
                    UpdatePulse();
                }
                m_IsEnabled = value;
            }
        }

        public bool UseSharedMaterial
        {
            get { return (m_UseSharedMaterial); }
            set { m_UseSharedMaterial = value; }
        }

        public bool IsPaused
        {
            get { return (m_IsPaused); }
            set { m_IsPaused = value; }
        }

        public float MinRatio
        {
            get { return (m_MinRatio); }
            set { m_MinRatio = value; }
        }

        public float MaxRatio
        {
            get { return (m_MaxRatio); }
            set { m_MaxRatio = value; }
        }

        public float Speed
        {
            get { return (m_Speed); }
            set { m_Speed = value; }
        }

        void Awake()
        {
            if (m_PlayOnAwake)
            {
                Initialize();
                if (m_StartDelay <= 0f)
                {
                    TurnOn();
                }
            }
        }
        void Update()
        {
            // A global pause also skips the start timer's tick, so the start delay waits too.
            if (PauseManager.Instance.IsPaused) return;

            if (m_IsEnabled && !m_IsPaused)
            {
                UpdatePulse();
            }

            // The start timer still ticks while this component's own IsPaused is set.
            if(m_StartTimer != null)
            {
                m_StartTimer.Update();
            }
        }

        public void Initialize()
        {
            m_Renderer = GetComponent<Renderer>();

            if(m_StartDelay > 0f)
            {
                m_StartTimer.Start(m_StartDelay);
                m_StartTimer.m_OnDone = TurnOn;
            }

            if(m_Renderer != null)
            {
                // Read once here and used as the ratio-0 end of every blend.
                m_StartingColor = m_UseSharedMaterial ? m_Renderer.sharedMaterial.color : m_Renderer.material.color;
            }
        }

        public void UpdateDisabledPulse(float ratio)
        {
            // The ratio is used directly, with no sine and no timer change, and mapped into
            // MinRatio..MaxRatio; e.g. ratio 0.5 with min 0 and max 1 gives a halfway blend.
            UpdateColor(Color.Lerp(m_StartingColor, m_LerpToColor, Mathf.Lerp(m_MinRatio, m_MaxRatio, ratio)));
        }

        protected virtual void UpdatePulse()
        {
            // Uses scaled Time.deltaTime, so the pulse halts when the time scale is 0.
            m_Timer += Time.deltaTime * m_Speed;

            // E.g. offset 0.75 gives 1.5 PI, where sin is -1, so the pulse starts at MinRatio.
            float pingPong = (Mathf.Sin(m_Timer + m_TimeOffset * 2f * Mathf.PI) + 1f) / 2f;
            float lerpRatio = Mathf.Lerp(m_MinRatio, m_MaxRatio, pingPong);

            UpdateColor(Color.Lerp(m_StartingColor, m_LerpToColor, lerpRatio));
        }

        private void UpdateColor(Color color)
        {
            if(m_Renderer != null)
            {
                if (m_UseSharedMaterial)
                {
                    m_Renderer.sharedMaterial.color = color;
                }
                else
                {
                    m_Renderer.material.color = color;
                }
            }
        }
        private void TurnOn()
        {
            IsEnabled = true;
        }
    }
}
