/*
 * Plays a steered particle effect from Source toward Target. Play moves the object to Source,
 * keeping its own z, and starts the particle system. After the system's main duration, it hands
 * the target to SteeredParticles.Initialize. Update must tick the timer for that handoff to
 * happen.
 */
using UnityEngine;

namespace TelraTia.BBDrift.Timeline
{
  public class TimelineSteeredParticles : MonoBehaviour
  {
    [SerializeField]
    private bool m_PlayOnNextUpdate;

    [SerializeField]
    private SteeredParticles m_ParticleSystem;

    public Vector3 Target { get; set; }
    public Vector3 Source { get; set; }

    public SteeredParticles SteeredParticles { get { return m_ParticleSystem; } }

    private BBDriftTimer m_Timer;

    void Update()
    {
      if (m_PlayOnNextUpdate)
      {
        // The flag is cleared at once, so setting it triggers exactly one Play.
        m_PlayOnNextUpdate = false;
        Play();
      }

      if (m_Timer != null)
      {
        m_Timer.Update();
      }
    }

    public void Play(bool steerParticles = true)
    {
      Vector3 source = Source;
      source.z = transform.position.z;
      transform.position = source;

      // The lambda captures this target, so later changes to Target do not affect a play already
      // in progress.
      Vector3 target = Target;
      target.z = transform.position.z;

      m_ParticleSystem.ParticleSystem.Play();

      if (steerParticles)
      {
        m_Timer = new BBDriftTimer(m_ParticleSystem.ParticleSystem.main.duration);
        m_Timer.m_OnDone = () =>
        {
          m_ParticleSystem.Initialize(target);
        };

        m_Timer.Start();
      }
    }
  }
}
