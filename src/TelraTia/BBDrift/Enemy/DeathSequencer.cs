namespace TelraTia.BBDrift.Enemy
{
    using System.Collections.Generic;
    using UnityEngine;
    using TelraTia.BBDrift.Common;
    using TelraTia.BBDrift.GameScene;
    using TelraTia.BBDrift.GameModes;
    using TelraTia.BBDrift.Utilities.Particle;

    /// <summary>
    /// Handles the creation of the boss or outpost's death sequence.
    /// Death FXs will be spawned once every replay time at the specified transforms in order, until all transforms have been covered.
    /// </summary>
    public class DeathSequencer : MonoBehaviour
    {
        /// <summary>
        /// How long each explosion will last and be replayed before spawning the next.
        /// </summary>
        private const float ONDEATH_EXPLOSION_DELAY = 0.2f;

        /// <summary>
        /// Pooled particle key; fetched from the same RoadObjectPool as m_ExplosionPrefab, once for
        /// every anchor.
        /// </summary>
        private const string SMOKE_TRAIL_PARTICLE_KEY = "Particles/SmokeTrail";

        /// <summary>
        /// Invoked once from EndSequence and then cleared, so a later Play needs a fresh
        /// subscription to be notified again.
        /// </summary>
        public System.Action m_OnSequenceDone;

        /// <summary>
        /// A series of Transforms that will be taken in order to spawn death FXs at until empty.
        /// </summary>
        [SerializeField]
        protected Transform m_ExplosionLocations;

        /// <summary>
        /// The on death audio clip to play.
        /// </summary>
        [SerializeField]
        protected AudioClip m_OnDeathAudioClip;

        /// <summary>
        /// The explosion size multiplier.
        /// </summary>
        [SerializeField]
        [Range(0.1f, 10f)]
        protected float m_ExplosionSizeModifier = 3.0f;

        /// <summary>
        /// The explosion object to spawn at death.
        /// </summary>
        [SerializeField]
        protected string m_ExplosionPrefab = "Particles/Explosion";

        /// <summary>
        /// A list containing the glow fxs that will be played in during the explosion sequence
        /// </summary>
        [SerializeField]
        protected List<ExplosionGlow> m_GlowList = new List<ExplosionGlow>();

        /// <summary>
        /// The animation speed the game will play at on boss death.
        /// </summary>
        [SerializeField]
        protected float m_TimeScaleOnStart = 0.5f;

        /// <summary>
        /// The lerp duration of the time scaling.
        /// </summary>
        [SerializeField]
        protected float m_TimeScaleOnStartLerpDuration = 0.25f;

        /// <summary>
        /// Filled from the children of m_ExplosionLocations in StartSequence; each SpawnExplosions
        /// call dequeues one anchor.
        /// </summary>
        private Queue<Transform> m_DeathExplosionAnchors = new Queue<Transform>();

        private BBDriftTimer m_ExplosionTimer = new BBDriftTimer(0f, false);

        /// <summary>
        /// Overwritten by Play before the sequence starts. When true, EndSequence leaves the slowed
        /// time scale in place.
        /// </summary>
        private bool m_IsFinalSequence = true;

        /// <summary>
        /// Starts the explosion sequence.
        /// </summary>
        public void Play()
        {
            // Read before StartSequence so that EndSequence knows whether to restore the normal
            // time scale.
            m_IsFinalSequence = InGameServiceLocator.Instance.GetService<GameModeController>().IsBossFinalPhase;
            StartSequence();
        }

        protected void Update()
        {
            if (m_ExplosionTimer != null)
            {
                m_ExplosionTimer.Update();
            }
        }

        private void StartSequence()
        {
            TimeScaler.Instance.SetTargetTimeScale(m_TimeScaleOnStart, m_TimeScaleOnStartLerpDuration, false);

            if (m_OnDeathAudioClip != null)
            {
                AudioManager.Instance.PlaySFX(m_OnDeathAudioClip);
            }

            // Cleared first so a repeated Play does not append to anchors left over from an
            // earlier run.
            m_DeathExplosionAnchors.Clear();

            // Pausing is turned off for the sequence, and nothing in this class turns it back on.
            InGameServiceLocator.Instance.GetService<PauseController>().CanPause = false;

            // Enumerating a Transform yields only its direct children, in sibling order. That
            // order is the explosion order.
            foreach (Transform t in m_ExplosionLocations)
            {
                m_DeathExplosionAnchors.Enqueue(t);
            }

            for (int i = 0; i < m_GlowList.Count; i++)
            {
                // Inactive glows are switched on first so every listed glow is shown when played.
                if(!m_GlowList[i].gameObject.activeInHierarchy)
                {
                    m_GlowList[i].gameObject.SetActive(true);
                }

                m_GlowList[i].Play();
            }

            // The first explosion fires immediately. Later ones wait ONDEATH_EXPLOSION_DELAY each,
            // so 5 anchors fire at 0, 0.2, 0.4, 0.6 and 0.8.
            SpawnExplosions();
        }

        /// <summary>
        /// Consumes one anchor per call and re-arms the timer while anchors remain. With no anchors
        /// at all it goes straight to EndSequence.
        /// </summary>
        private void SpawnExplosions()
        {
            RoadObjectPool pool = InGameServiceLocator.Instance.GetService<RoadObjectPool>();

            if (m_DeathExplosionAnchors.Count > 0)
            {
                Transform anchor = m_DeathExplosionAnchors.Dequeue();
                GameObject explosionInstance = pool.GetParticleSystem(m_ExplosionPrefab);
                if (explosionInstance != null)
                {
                    // Parented to the anchor so the effect follows that part of the boss.
                    explosionInstance.transform.parent = anchor;
                    explosionInstance.transform.position = anchor.position;
                    // Scales relative to the instance's current scale: a scale of 1 with the
                    // default modifier becomes 3.
                    explosionInstance.transform.localScale = explosionInstance.transform.localScale * m_ExplosionSizeModifier;
                    explosionInstance.SetActive(true);
                    var particleComponent = explosionInstance.GetComponent<SelfCleaningParticleSystem>();
                    particleComponent.Play(m_ExplosionPrefab);
                }

                // The smoke trail is still spawned when the explosion fetch returned null.
                var smokeTrail = pool.GetParticleSystem(SMOKE_TRAIL_PARTICLE_KEY);
                if (smokeTrail != null)
                {
                    smokeTrail.transform.parent = anchor;
                    smokeTrail.transform.position = anchor.position;
                    smokeTrail.SetActive(true);

                    var particle = smokeTrail.GetComponent<ParticleSystem>();
                    particle.Play();
                }
            }

            // Checked again after the dequeue, so the sequence ends on the same call as the last
            // explosion rather than one delay later.
            if (m_DeathExplosionAnchors.Count > 0)
            {
                m_ExplosionTimer.Start(ONDEATH_EXPLOSION_DELAY);
                // The timer calls back into this method, which forms the loop over the remaining
                // anchors.
                m_ExplosionTimer.m_OnDone = SpawnExplosions;
            }
            else
            {
                EndSequence();
            }

        }

        private void EndSequence()
        {
            // Normal speed (1 over 1 second) is restored only outside the boss final phase.
            if (!m_IsFinalSequence)
            {
                TimeScaler.Instance.SetTargetTimeScale(1f, 1.0f, false);
            }

            if (m_OnSequenceDone != null)
            {
                m_OnSequenceDone();
                m_OnSequenceDone = null;
            }
        }
    }
}
