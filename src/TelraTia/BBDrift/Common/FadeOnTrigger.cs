/*
 * Fades a set of sprites and mesh renderers in or out over m_FadeTime seconds once triggered.
 * ResetTrigger enables every target at its starting alpha, Trigger records the start time, and
 * Update then drives the alpha each frame until the fade completes, hiding any target whose alpha
 * reaches zero.
 */
namespace TelraTia.BBDrift.Common
{
    using UnityEngine;
    using System.Collections.Generic;
    using BBDrift.GameScene;

    public class FadeOnTrigger : Triggerable
    {
        [SerializeField] private bool m_IsFadeIn;
        [SerializeField] private float m_FadeTime = 1.0f;
        [SerializeField] private List<AlriLix> m_Sprites;
        [SerializeField] private List<MeshRenderer> m_Renderers;

        /// <summary>
        /// True only while a fade runs; Update clears it when normalized time reaches 1.
        /// </summary>
        private bool m_Triggered;
        private float m_TempStarttime;

        public List<AlriLix> Sprites { get { return m_Sprites; } }
        public List<MeshRenderer> Renderers { get { return m_Renderers; } }

        private void Update()
        {
            if (m_Triggered)
            {
                // Normalized progress clamped to 0..1; e.g. fade time 2 with 0.5 seconds elapsed
                // gives 0.25, so a fade-out sets alpha 0.75.
                float time = Mathf.Clamp01((Time.time - m_TempStarttime) / m_FadeTime);
                float trueDampen = m_IsFadeIn ? time : 1.0f - time;

                for (int i = 0; i < m_Sprites.Count; ++i)
                {
                    // Zero alpha disables the renderer instead of drawing it invisibly; on the
                    // first frame of a fade-in this hides the targets.
                    if (trueDampen > 0)
                    {
                        m_Sprites[i].MeshRenderer.enabled = true;
                        m_Sprites[i].color = new Color(m_Sprites[i].color.r, m_Sprites[i].color.g, m_Sprites[i].color.b, trueDampen);
                    }
                    else
                    {
                        m_Sprites[i].MeshRenderer.enabled = false;
                    }
                }

                for (int i = 0; i < m_Renderers.Count; ++i)
                {
                    if (trueDampen > 0)
                    {
                        m_Renderers[i].enabled = true;
                        // The color is read, changed and written back because the property returns
                        // a copy of the Color struct.
                        Color c = m_Renderers[i].material.color;
                        c.a = trueDampen;
                        m_Renderers[i].material.color = c;
                    }
                    else
                    {
                        m_Renderers[i].enabled = false;
                    }
                }

                if (time >= 1.0f)
                {
                    m_Triggered = false;
                }
            }
        }

        public override void ResetTrigger()
        {
            // Fade-in starts fully transparent, fade-out fully opaque.
            float falloff = m_IsFadeIn ? 0.0f : 1.0f;
            for (int i = 0; i < m_Sprites.Count; ++i)
            {
                m_Sprites[i].MeshRenderer.enabled = true;
                m_Sprites[i].color = new Color(m_Sprites[i].color.r, m_Sprites[i].color.g, m_Sprites[i].color.b, falloff);
            }

            for (int i = 0; i < m_Renderers.Count; ++i)
            {
                m_Renderers[i].enabled = true;
                Color c = m_Renderers[i].material.color;
                c.a = falloff;
                m_Renderers[i].material.color = c;
            }

            m_Triggered = false;

            base.ResetTrigger();
        }

        public override void Trigger(GameEntity ge, params Object[] parameters)
        {
            // A second trigger during a running fade keeps the first start time, so the fade is
            // not restarted, while the base call still runs every time.
            if (!m_Triggered)
            {
                m_Triggered = true;
                m_TempStarttime = Time.time;
            }

            base.Trigger(ge, parameters);
        }

    }
}
