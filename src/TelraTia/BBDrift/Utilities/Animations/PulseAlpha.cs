/*
 * Animates the alpha of the first target found among the children: an AlriLix sprite, else a
 * LineRenderer's gradient, else a Renderer's material color. While the component is enabled and
 * paused neither locally nor by PauseManager, each Update advances a timer and maps a sine wave
 * into the range from MinAlpha to MaxAlpha. Awake picks the speed and phase offset once at random
 * from the serialized min and max pairs and calls Initialize before any pulse runs. Disabling
 * snaps the alpha to DisabledAlpha unless UseDisableAlphaOnDisabled has been cleared.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace TelraTia.BBDrift.Utilities.Animations
{
    public class PulseAlpha : MonoBehaviour
    {
        [Header("Optim")]
        [SerializeField]
        protected bool m_PlayOnAwake = false;

        /// <summary>
        /// True writes to sharedMaterial, changing every renderer that uses that material; false
        /// uses Renderer.material, which gives this renderer its own instance.
        /// </summary>
        [SerializeField]
        protected bool m_UseSharedMaterial = false;

        [Header("Alpha")]
        [SerializeField]
        protected float m_DisabledAlpha = 0f;
        [SerializeField]
        protected float m_MinAlpha = 0f;

        [SerializeField]
        protected float m_MaxAlpha = 1f;

        [Header("Speed & Time")]
        [FormerlySerializedAs("m_Speed")]
        [SerializeField]
        protected float m_MinSpeed = 1f;

        [SerializeField]
        protected float m_MaxSpeed;

        /// <summary>
        /// Phase as a fraction of a full cycle: 0.25 shifts the sine by PI/2, so at timer 0 the
        /// pulse starts at MaxAlpha.
        /// </summary>
        [Tooltip("The offset of 2PI to start the sine wave.")]
        [FormerlySerializedAs("m_TimeOffset")]
        [SerializeField]
        [Range(0f,1f)]
        protected float m_MinTimeOffset = 0f;

        [SerializeField]
        [Range(0f,1f)]
        protected float m_MaxTimeOffset;

        [SerializeField]
        protected bool m_UseUnscaledTime = false;

        protected AlriLix m_Sprite;
        protected Renderer m_Renderer;

        protected LineRenderer m_LineRenderer;

        /// <summary>
        /// The line's alpha keys as they were at Initialize; each update scales these stored
        /// values, so repeated updates don't compound toward zero.
        /// </summary>
        protected GradientAlphaKey[] m_LineAlphaKeys;

        protected float m_Timer = 0f;
        protected bool m_IsEnabled = false;
        protected bool m_IsPaused = false;
        protected float m_CurrentSpeed;
        protected float m_CurrentTimeOffset;

        /// <summary>
        /// Only the alpha of this cached color changes; its RGB stays as read in Initialize.
        /// </summary>
        protected Color m_MaterialColor = Color.white;

        public virtual bool IsEnabled
        {
            get { return (m_IsEnabled); }
            set
            {
                // Setting the current value does nothing, so a repeated enable doesn't restart the
                // pulse.
                if (value != m_IsEnabled)
                {
                    m_IsEnabled = value;

                    if (m_IsEnabled)
                    {
                        // Enabling restarts the cycle and applies one step at once, so the target
                        // never shows a stale alpha for a frame.
                        m_Timer = 0f;
                        UpdatePulse();
                    }
                    else
                    {
                        if (this.UseDisableAlphaOnDisabled)
                        {
                            UpdateAlpha(m_DisabledAlpha);
                        }
                    }
                }
            }
        }

        public bool UseDisableAlphaOnDisabled { get; set; }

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

        public float DisabledAlpha
        {
            get { return (m_DisabledAlpha); }
            set { m_DisabledAlpha = value; }
        }

        public float MinAlpha
        {
            get { return (m_MinAlpha); }
            set { m_MinAlpha = value; }
        }

        public float MaxAlpha
        {
            get { return (m_MaxAlpha); }
            set { m_MaxAlpha = value; }
        }

        public float Speed
        {
            get { return (m_CurrentSpeed); }
            set { m_CurrentSpeed = value; }
        }

        void Awake()
        {
            UseDisableAlphaOnDisabled = true;
			
			// A max below its min is raised to the min, e.g. min 2 and max 0 give a speed of
			// exactly 2.
			if (m_MaxSpeed < m_MinSpeed) {
				m_MaxSpeed = m_MinSpeed;
			}
			
			if (m_MaxTimeOffset < m_MinTimeOffset) {
				m_MaxTimeOffset = m_MinTimeOffset;
			}
            m_CurrentSpeed = Random.Range(m_MinSpeed, m_MaxSpeed);
            m_CurrentTimeOffset = Random.Range(m_MinTimeOffset, m_MaxTimeOffset);
            // Must run before IsEnabled is set below, because UpdatePulse writes to the targets
            // Initialize caches.
            Initialize();

            if (m_PlayOnAwake)
            {
                IsEnabled = true;
            }
        }
        void Update()
        {
            // A global pause skips UpdatePulse, so the timer stops and the pulse resumes where it
            // left off.
            if (PauseManager.Instance.IsPaused) return;

            if (m_IsEnabled && !m_IsPaused)
            {
                UpdatePulse();
            }
        }

        public void Initialize()
        {
            // An AlriLix takes priority; the LineRenderer is looked for only when no sprite
            // exists, and a plain Renderer only when neither does.
            m_Sprite = GetComponentInChildren<AlriLix>();
            if(m_Sprite == null) {
                m_LineRenderer = GetComponentInChildren<LineRenderer>();
                if(m_LineRenderer != null) {
                    m_LineAlphaKeys = new GradientAlphaKey[m_LineRenderer.colorGradient.alphaKeys.Length];
                    for(int i = 0; i != m_LineRenderer.colorGradient.alphaKeys.Length; ++i) {
                        m_LineAlphaKeys[i] = m_LineRenderer.colorGradient.alphaKeys[i];
                    }
                } else {
                    m_Renderer = GetComponentInChildren<Renderer>();

                    if(m_Renderer != null)
                    {
                        // Reading Renderer.material here already creates this renderer's own
                        // material instance.
                        m_MaterialColor = m_UseSharedMaterial ? m_Renderer.sharedMaterial.color : m_Renderer.material.color;
                    }
                }
            }
        }

        /// <summary>
        /// Blends from DisabledAlpha toward the current pulse value without advancing the timer;
        /// e.g. disabled 0, min 0.2, max 1, timer 0 and offset 0 give pulse 0.6, and ratio 0.5
        /// yields 0.3.
        /// </summary>
        public void UpdateDisabledPulse(float ratio)
        {
            float pingPong = (Mathf.Sin(m_Timer + m_CurrentTimeOffset * 2f * Mathf.PI) + 1f) / 2f;
            float lerpValue = Mathf.Lerp(m_MinAlpha, m_MaxAlpha, pingPong);

            UpdateAlpha(Mathf.Lerp(m_DisabledAlpha, lerpValue, ratio));
        }

        protected virtual void UpdatePulse()
        {
            float deltaTime = m_UseUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            m_Timer += deltaTime * m_CurrentSpeed;

            // Maps the sine from -1..1 into 0..1; at timer 0 with offset 0, sin 0 gives 0.5,
            // halfway between MinAlpha and MaxAlpha.
            float pingPong = (Mathf.Sin(m_Timer + m_CurrentTimeOffset * 2f * Mathf.PI) + 1f) / 2f;
            float lerpValue = Mathf.Lerp(m_MinAlpha, m_MaxAlpha, pingPong);

            UpdateAlpha(lerpValue);
        }

        void UpdateAlpha(float alpha)
        {
            // An alpha outside 0..1 is ignored rather than clamped, so the target keeps its last
            // alpha for that frame.
            if (alpha >= 0f && alpha <= 1f)
            {
                if(m_Sprite != null)
                {
                    m_Sprite.Alpha = alpha;
                }
                else if(m_LineRenderer != null) {
                    Gradient gradient = new Gradient();
                    // The gradient is rebuilt and reassigned as a whole, keeping the color keys
                    // and key times and scaling each stored alpha, e.g. 0.8 at pulse 0.5 becomes
                    // 0.4.
                    GradientAlphaKey[] keys =  new GradientAlphaKey[m_LineRenderer.colorGradient.alphaKeys.Length];
                    for(int i = 0; i != m_LineRenderer.colorGradient.alphaKeys.Length; ++i) {
                        keys[i] = new GradientAlphaKey(m_LineAlphaKeys[i].alpha * alpha, m_LineRenderer.colorGradient.alphaKeys[i].time);
                    }
                    gradient.SetKeys(m_LineRenderer.colorGradient.colorKeys, keys);
                    m_LineRenderer.colorGradient = gradient;
                }                
                else if(m_Renderer != null)
                {
                    m_MaterialColor.a = alpha;

                    if (m_UseSharedMaterial)
                    {
                        m_Renderer.sharedMaterial.color = m_MaterialColor;
                    }
                    else
                    {
                        m_Renderer.material.color = m_MaterialColor;
                    }
                }
            }
        }
    }
}
