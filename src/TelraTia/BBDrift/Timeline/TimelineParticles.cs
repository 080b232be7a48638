/*
 * Starts or stops a particle system when flags animated by a timeline switch from false to true.
 * Each flag is tracked against its value from the previous frame, so each call happens once per
 * switch.
 */
using UnityEngine;

namespace TelraTia.BBDrift.Timeline
{
  public class TimelineParticles : MonoBehaviour
  {
    [SerializeField]
    private bool m_PlayOnNextUpdate;
    [SerializeField]
    private bool m_StopOnNextUpdate;

    [SerializeField]
    private ParticleSystem m_ParticleSystem;

    private bool m_PlayOnPreviousUpdate;
    private bool m_StopOnPreviousUpdate;

    void Update()
    {
      if (m_PlayOnNextUpdate && !m_PlayOnPreviousUpdate)
      {
        m_ParticleSystem.Play();
      }

      m_PlayOnPreviousUpdate = m_PlayOnNextUpdate;

      // Play and stop are checked independently. If both flags switch on in the same frame, both
      // calls run, play first.
      if (m_StopOnNextUpdate && !m_StopOnPreviousUpdate)
      {
        m_ParticleSystem.Stop();
      }

      m_StopOnPreviousUpdate = m_StopOnNextUpdate;
    }
  }
}
