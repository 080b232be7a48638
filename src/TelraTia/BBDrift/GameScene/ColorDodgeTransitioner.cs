using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    /// <summary>
    /// Fades the colour-dodge screen overlay in and out: its material's blend goes to 1 (on) or 0 (off) over the
    /// transition time, or at once; the overlay only draws while the blend is above 0.
    /// </summary>
    public class ColorDodgeTransitioner : MonoBehaviour
    {
        private const string BLEND_PROPERTY = "_Blend";

        #region Fields

        [SerializeField]
        private Renderer m_Renderer = null;

        /// <summary>
        /// Seconds a full fade takes.
        /// </summary>
        [SerializeField]
        private float m_TransitionDuration = 1f;

        private float m_Blend = 0f;
        private float m_TargetBlend = 0f;

        #endregion

        #region Public Methods

        public void TransitionOn(bool immediate)
        {
            SetTargetBlend(1f, immediate);
        }

        public void TransitionOff(bool immediate)
        {
            SetTargetBlend(0f, immediate);
        }

        #endregion

        #region MonoBehaviour

        private void Update()
        {
            if (m_Blend != m_TargetBlend)
            {
                m_Blend = Mathf.MoveTowards(m_Blend, m_TargetBlend, Time.deltaTime / m_TransitionDuration);
                ApplyBlend();
            }
        }

        #endregion

        #region Private Methods

        private void SetTargetBlend(float blend, bool immediate)
        {
            m_TargetBlend = blend;

            if (immediate)
            {
                m_Blend = blend;
                ApplyBlend();
            }
        }

        private void ApplyBlend()
        {
            m_Renderer.material.SetFloat(BLEND_PROPERTY, m_Blend);
            m_Renderer.enabled = m_Blend > 0f;
        }

        #endregion
    }
}
