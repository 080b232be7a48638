/*
 * Adds a delayed area explosion to a destructible entity. OnDestroyEntity first runs the base
 * destroy logic, then starts a timer for the attribute's explosion delay, and shows particles and
 * camera shake at once. When the timer ends, Explode damages health components within two radii,
 * one for the player car and one for destructible obstacles. OnRemoved stops the pending timer and
 * clears the damage override, so a pooled instance starts fresh.
 */
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.GameScene.Cameras;
using TelraTia.BBDrift.GameScene.Health;
using TelraTia.BBDrift.Utilities.Particle;
using UnityEngine;

namespace TelraTia.BBDrift.Common
{
    public class GameEntityExplodable : GameEntityDestructible
    {
        private const string PLAYER_LAYER = "Player";
        private const string DESTRUCTIBLES_LAYER = "Destructible";
        private const string EXPLOSION_PARTICLE_KEY = "Particles/ExplosionBarrel";

        /// <summary>
        /// Fixed size of the shared hit buffer. OverlapCircleNonAlloc returns at most this many
        /// colliders per query.
        /// </summary>
        private const int OVERLAP_CIRCLE_COUNT = 50;
        /// <summary>
        /// Static, so every explodable reuses one results buffer with no per-explosion allocation.
        /// </summary>
        private static Collider2D[] m_OverlapColliders = new Collider2D[OVERLAP_CIRCLE_COUNT];

        private BBDriftTimer m_ExplosionTimer;
        /// <summary>
        /// While set, replaces the attribute's player damage. Cleared on removal.
        /// </summary>
        private int? m_ExplosionPlayerOverrideDamage;

        /// <summary>
        /// Added to the particle z, so the effect sits 10 units toward negative z from the entity.
        /// </summary>
        private readonly float PARTICLE_Z_DEPTH = -10.0f;

        [SerializeField]
        protected float m_ExplosionScale = 1.0f;
        
        [SerializeField]
        protected string m_ExplosionParticleKey = EXPLOSION_PARTICLE_KEY;
        
        [SerializeField]
        protected float m_ExplosionShakeIntensity = 0.3f;
        
        [SerializeField]
        protected float m_ExplosionShakeDuration = 0.3f;

        protected override void Update()
        {
            base.Update();

            if(m_ExplosionTimer != null)
            {
                m_ExplosionTimer.Update();
            }
        }

        protected override void InternalInit()
        {
            base.InternalInit();

            if(string.IsNullOrEmpty(m_ExplosionParticleKey))
            {
                m_ExplosionParticleKey = EXPLOSION_PARTICLE_KEY;
            }
        }

        /// <summary>
        /// Override call to Destroy on collision from a player entity
        /// </summary>
        /// <param name="velocity">Velocity of the colliding object, used to apply force onto the destructible object</param>
        public override void OnDestroyEntity(Vector2 velocity, Vector2 contactPoint)
        {
            //Call GameEntityDestructible's OnDestroyEntity()
            base.OnDestroyEntity(velocity, contactPoint);

			// A fresh timer is made on each destruction. Update ticks it, and Explode runs when it
			// finishes.
			m_ExplosionTimer = new BBDriftTimer(AttributeData.ExplosionDelay, true);
	        m_ExplosionTimer.m_OnDone = Explode;
        	m_ExplosionTimer.Start();

            ShowParticles();
            CameraShake();
        }

        // used because the particle animation doesnt actually do anything
        public void SetToDestroyedState()
        {
        	// Forces health to zero and then switches to post-collision visuals with the collider
        	// disabled, without starting the explosion timer, particles or shake.
        	if ( m_HealthComponent.CurrentHealth > 0 )
            {
                m_HealthComponent.Hit( m_HealthComponent.CurrentHealth + 1 );
            }

            //Reset the health bar
            if(m_HealthBar != null)
            {
            	RoadObjectPool.ReleaseHealthBar( m_HealthBarPath, m_HealthBar );
                m_HealthBar = null;
            }

			m_HasTriggered = true;
        	m_TriggeredNearMiss = false;

        	if ( m_PreCollisionVisuals != null )
        	{
        		m_PreCollisionVisuals.SetActive(false);
        	}

        	if ( m_PostCollisionVisuals != null )
        	{
        		m_PostCollisionVisuals.SetActive(true);
        	}

			if ( m_Collider != null )
			{
				m_Collider.enabled = false;
			}
        }

        public void OverridePlayerExplosionDamage(float damage)
        {
            // The cast truncates toward zero, so 12.9 becomes 12.
            m_ExplosionPlayerOverrideDamage = (int)damage;
        }

        public override void OnRemoved()
        {
            base.OnRemoved();

            m_ExplosionPlayerOverrideDamage = null;

            if(m_ExplosionTimer != null)
            {
                // Clearing the callback stops a pending explosion from firing after the object
                // goes back to the pool.
                m_ExplosionTimer.Stop();
                m_ExplosionTimer.m_OnDone = null;
            }
        }

        private void Explode()
        {
            int playerDamage = m_ExplosionPlayerOverrideDamage ?? AttributeData.ExplosionPlayerDamage;
			// The layer index is turned into a single-bit mask. Player damage uses the override
			// when one is set.
			ExplodeFor(playerDamage, AttributeData.ExplosionPlayerRadius, CollisionMediator.eColliderType.PLAYER_CAR, 1 << LayerMask.NameToLayer(PLAYER_LAYER));
            ExplodeFor(AttributeData.ExplosionObstacleDamage, AttributeData.ExplosionObstacleRadius, CollisionMediator.eColliderType.OBSTACLE, 1 << LayerMask.NameToLayer(DESTRUCTIBLES_LAYER));
        }

        private void ExplodeFor(int damage, float radius, CollisionMediator.eColliderType colliderType, int layerMask)
        {
            // Only the first overlapCount entries of the shared buffer belong to this query. Older
            // entries are left over from earlier calls.
            int overlapCount = Physics2D.OverlapCircleNonAlloc(transform.position, radius, m_OverlapColliders, layerMask);
            for(int i = 0; i != overlapCount; ++i)
            {
                HealthComponent healthComponent = CarUtilities.GetHealthComponent(m_OverlapColliders[i]);
                if(healthComponent != null)
                {
					ICollisionHandler collisionHandler = m_OverlapColliders[i].GetComponentInParent<ICollisionHandler>();
                    // since we overlap with boundaries, we need to make sure we only get the colliders that we intend to hurt.
                    if(collisionHandler != null && collisionHandler.ColliderType() == colliderType)
                    {
                        // Each matching collider in range gets the full damage. There is no
                        // falloff with distance.
                        healthComponent.Hit(damage);
                    }
                }
            }
        }

        private void ShowParticles()
        {
            GameObject particleObject = RoadObjectPool.GetParticleSystem(m_ExplosionParticleKey);
            if(particleObject != null)
            {
                // Parented under the world shifter's shifted transform instead of this entity, so
                // the effect outlives the entity's removal.
                particleObject.transform.parent = InGameServiceLocator.Instance.GetService<WorldShifter>().ShiftedTransform;
                Vector3 particlePosition = transform.position;
                particlePosition.z += PARTICLE_Z_DEPTH;
                particleObject.transform.position = particlePosition;
                particleObject.transform.localScale = Vector3.one * m_ExplosionScale;
                
                SelfCleaningParticleSystem particleSystem = particleObject.GetComponent<SelfCleaningParticleSystem>();
                ExplosionGlow explosionGlow = particleObject.GetComponent<ExplosionGlow>();
                
                // Plays only when both the particle and glow components are present. Otherwise the
                // pooled object is placed but not started.
                if(particleSystem != null && explosionGlow != null)
                {
                    particleSystem.Play(m_ExplosionParticleKey);
                    explosionGlow.Play();
                }
            }
        }

        private void CameraShake()
        {
            InGameServiceLocator.Instance.GetService<CamerasController>().Shake(m_ExplosionShakeIntensity, m_ExplosionShakeDuration);
        }
    }
}
