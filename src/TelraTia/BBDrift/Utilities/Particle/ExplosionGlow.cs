using UnityEngine;

namespace TelraTia.BBDrift.Utilities.Particle
{
    /// <summary>
    /// The flash of light of an explosion: its glow sprite shows at full alpha and fades out over the duration, then
    /// the glow switches itself off.
    /// </summary>
    public class ExplosionGlow : MonoBehaviour
    {
        [SerializeField]
        private AlriLix m_GlowSprite;

        [SerializeField]
        private float m_Duration = 0.3f;

        [SerializeField]
        private float m_MaxAlpha = 1f;

        private float m_Elapsed;
        private bool m_IsPlaying;

        public void Play()
        {
            m_Elapsed = 0f;
            m_IsPlaying = true;
            m_GlowSprite.Alpha = m_MaxAlpha;
        }

        private void Update()
        {
            if (!m_IsPlaying)
            {
                return;
            }

            m_Elapsed += Time.deltaTime;
            float ratio = m_Duration > 0f ? Mathf.Clamp01(m_Elapsed / m_Duration) : 1f;
            m_GlowSprite.Alpha = Mathf.Lerp(m_MaxAlpha, 0f, ratio);

            if (ratio >= 1f)
            {
                m_IsPlaying = false;
                gameObject.SetActive(false);
            }
        }
    }
}
