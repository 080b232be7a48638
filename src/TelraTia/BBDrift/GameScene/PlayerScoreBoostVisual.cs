/*
 * Adds a particle burst to the base boost visual by turning emission off on Awake, on at start and
 * off on stop.
 */
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    public class PlayerScoreBoostVisual : PlayerBoostVisual
    {
        [SerializeField] private ParticleSystem m_Particles;

        protected override void Awake()
        {
            base.Awake();
            // The emission module is a struct handle onto the particle system, so setting enabled
            // on the local copy still changes the system.
            var emission = m_Particles.emission;
            emission.enabled = false;
        }

        public override void StartVisual()
        {
            base.StartVisual();
            var emission = m_Particles.emission;
            emission.enabled = true;
        }

        public override void StopVisual(float speed = 1f)
        {
            base.StopVisual(speed);
            var emission = m_Particles.emission;
            emission.enabled = false;
        }
    }
}
