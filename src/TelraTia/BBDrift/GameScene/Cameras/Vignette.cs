using UnityEngine;

namespace TelraTia.BBDrift.GameScene.Cameras
{
    /// <summary>
    /// A darkened screen edge: fades its renderer's colour alpha in on Show and out on Hide, in unscaled time (it is
    /// shown while the game is slowed down).
    /// </summary>
    public class Vignette : MonoBehaviour
    {
        [SerializeField]
        private Renderer m_Renderer;

        [SerializeField]
        private float m_FadeDuration = 0.5f;

        [SerializeField]
        private float m_MaxAlpha = 1f;

        private float m_Alpha;
        private float m_TargetAlpha;

        public bool IsShowing { get; private set; }

        private void Awake()
        {
            ApplyAlpha(0f);
        }

        private void Update()
        {
            if (m_Alpha != m_TargetAlpha)
            {
                float step = m_FadeDuration > 0f ? m_MaxAlpha * Time.unscaledDeltaTime / m_FadeDuration : m_MaxAlpha;
                ApplyAlpha(Mathf.MoveTowards(m_Alpha, m_TargetAlpha, step));
            }
        }

        /// <summary>
        /// Shows the vignette: at once, or fading in.
        /// </summary>
        public void Show(bool immediate)
        {
            IsShowing = true;
            m_TargetAlpha = m_MaxAlpha;

            if (immediate)
            {
                ApplyAlpha(m_TargetAlpha);
            }
        }

        /// <summary>
        /// Hides the vignette: at once, or fading out.
        /// </summary>
        public void Hide(bool immediate)
        {
            IsShowing = false;
            m_TargetAlpha = 0f;

            if (immediate)
            {
                ApplyAlpha(m_TargetAlpha);
            }
        }

        private void ApplyAlpha(float alpha)
        {
            m_Alpha = alpha;

            if (m_Renderer != null)
            {
                m_Renderer.enabled = alpha > 0f;

                Color color = m_Renderer.material.color;
                color.a = alpha;
                m_Renderer.material.color = color;
            }
        }
    }
}
