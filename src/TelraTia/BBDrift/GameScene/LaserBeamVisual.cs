/*
 * Draws a beam of a given length and width from three anchors. UpdateDimensions places the end
 * anchor at the length, centres and stretches the middle anchor over it, and scales this object's
 * x to the width. PlayParticles switches an optional particle system.
 */
using UnityEngine;
using TelraTia.BBDrift.Scrolling;

namespace TelraTia.BBDrift.GameScene
{
    public class LaserBeamVisual : MonoBehaviour
    {
        [SerializeField]
        private Transform m_StartAnchor;
        [SerializeField]
        private Transform m_MiddleAnchor;
        [SerializeField]
        private Transform m_EndAnchor;
        [Space]
        [SerializeField]
        private ParticleSystem m_BeamParticles;

        [Space]
        [SerializeField]
        private ScrollController m_BeamOverlayScroller;

        private Vector3 m_MiddleAnchorScale;
        private Vector3 m_BeamScale;

        private float m_CurrentLength;
        public float CurrentLength
        {
            get
            {
                return m_CurrentLength;
            }
        }

        private float m_CurrentWidth;
        public float CurrentWidth
        {
            get
            {
                return m_CurrentWidth;
            }
        }

        /// <summary>
        /// Starts collapsed, with zero width, a zero-height middle piece and all anchors at the
        /// start, so nothing shows before the first UpdateDimensions.
        /// </summary>
        private void Awake()
        {
            m_BeamScale = Vector3.one;
            m_BeamScale.x = 0f;
            transform.localScale = m_BeamScale;

            m_MiddleAnchorScale = Vector3.one;
            m_MiddleAnchorScale.y = 0f;

            m_EndAnchor.position = m_StartAnchor.position;
            m_MiddleAnchor.position = m_StartAnchor.position;
        }

        public void UpdateDimensions(float length, float width)
        {
            m_CurrentLength = length;
            m_CurrentWidth = width;

            m_EndAnchor.localPosition = m_StartAnchor.localPosition;
            m_EndAnchor.Translate(0f, m_CurrentLength, 0f, Space.Self);

            m_MiddleAnchor.position = m_StartAnchor.position;
            // Translate defaults to local space, so the middle anchor sits half the length along
            // the beam. Length 10 puts it at 5 with y scale 10, spanning start to end.
            m_MiddleAnchor.Translate(0f, m_CurrentLength / 2f, 0f);

            m_MiddleAnchorScale.y = m_CurrentLength;
            m_MiddleAnchor.localScale = m_MiddleAnchorScale;

            m_BeamScale.x = m_CurrentWidth;
            transform.localScale = m_BeamScale;
        }

        public void PlayParticles(bool play)
        {
            // Play or Stop is called only on a change of state, so calling this every update
            // doesn't restart the particles.
            if(m_BeamParticles != null)
            {
                if(play && !m_BeamParticles.isPlaying)
                {
                    m_BeamParticles.Play();
                }
                else if(!play && !m_BeamParticles.isStopped)
                {
                    m_BeamParticles.Stop();
                }
            }
        }
    }
}
