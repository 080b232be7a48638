/*
 * Runs the lifecycle of pooled projectiles that ProjectileController drives. Init resets visuals,
 * trail, collider, removal flags and stats, and takes the flight direction from transform.up, so
 * the object must be oriented before Init. Each physics step the controller first lowers Lifetime,
 * then calls FixedUpdateProjectileComponent. That call either moves the rigidbody or, for
 * projectiles with a distance collider, stretches the box collider over the step and leaves the
 * move to LatePhysicsUpdateProjectileComponent. DestroyProjectile either flags removal at once or,
 * when there is a trail, hides the projectile and lets a timer shrink the trail before flagging
 * it. The controller returns flagged projectiles to the pool.
 */
#define DEBUG_LOGS

using TelraTia.BBDrift.Common;
using UnityEngine;
using System.Collections.Generic;

namespace TelraTia.BBDrift.GameScene
{
    [RequireComponent(typeof(Rigidbody2D))]
    public class ProjectileComponent : MonoBehaviour, ICollisionHandler
    {
        // ----------------------------------------
        // PRIVATE MEMBERS
        protected const string DEFAULT_BULLET_DESTROY_VISUAL_KEY = "Particles/Bullets/BulletParticles1";

        private const float TRAIL_REMOVE_TIME = 0.15f;

        [HideInInspector, SerializeField]
        protected string m_ID = null;

        [SerializeField]
        protected GameObject m_Visuals = null;

        [SerializeField]
        protected Rigidbody2D m_Rigidbody = null;

        [SerializeField]
        protected Collider2D m_Collider = null;

        [SerializeField]
        protected EdgeCollider2D m_DistanceCollider = null;

        [SerializeField]
        protected VisibilityUpdater m_VisibilityUpdater = null;

        [SerializeField]
        protected TrailRenderer m_Trail;

        [SerializeField]
        private bool m_UseGradientForOndestroyedParticles = false;

        [SerializeField]
        private Gradient m_OnDestroyedParticleColor = null;

        [SerializeField]
        private AudioClip[] m_AppearSFX = null;

        [SerializeField]
        private bool m_PanAudio = false;

        protected float m_Damage;
        protected float m_Speed;
        protected float m_Lifetime;
        protected Vector2 m_Direction;

        /// <summary>
        /// Set once the projectile may go back to the pool; ProjectileController checks it every
        /// step, and the movement methods skip a flagged projectile.
        /// </summary>
        protected bool m_WaitingRemoval;
        protected LayerMask m_CollisionLayers;

        protected float PROJECTILE_MAX_LIFETIME = 5f;

        [SerializeField]
        protected int m_PoolSize = 20;

        [SerializeField]
        private List<ParticleSystem> m_Particles = new List<ParticleSystem>();

        [SerializeField]
        protected float m_TrailTime = 0.5f;

        [SerializeField]
        private string m_DestroyParticlesKey = DEFAULT_BULLET_DESTROY_VISUAL_KEY;

        /// <summary>
        /// True while the shortened trail fades out; during that time the fixed step only advances
        /// m_TrailRemovalTimer.
        /// </summary>
        protected bool m_RemovingTrail = false;
        protected BBDriftTimer m_TrailRemovalTimer = new BBDriftTimer(1, true);
        // ----------------------------------------
        // PUBLIC MEMBERS

        // ----------------------------------------
        // GETTER/SETTERS

        /// <summary>
        /// Gets the ID.
        /// This is used to know what kind of projectile this is to retrieve it when needed.
        /// </summary>
        public string ID { get { return m_ID; } }

        public int RequiredPoolSize { get { return m_PoolSize; } }

        public bool WaitingRemoval { get { return m_WaitingRemoval; } }

        public float Damage
        {
            get { return m_Damage; }
            set { m_Damage = value; }
        }

        public float Speed
        {
            get { return m_Speed; }
            set { m_Speed = value; }
        }

        public float Lifetime
        {
            get { return m_Lifetime; }
            set
            {
                m_Lifetime = value;
                // Running out of lifetime flags removal directly and skips the trail fade. For
                // example, 0.01 left minus a 0.02 step gives -0.01, and the controller releases
                // the projectile in the same pass.
                if (m_Lifetime <= 0)
                {
                    m_WaitingRemoval = true;
                }
            }
        }

        public Vector2 Direction
        {
            get { return m_Direction; }
        }

        public Transform FollowTransform { get; set; }

        public Collider2D DistanceCollider { get { return m_DistanceCollider; } }

        // ----------------------------------------
        // MONOBEHAVIOURS


        // ----------------------------------------
        // PUBLIC METHODS		
        /// <summary>
        /// Sets the "speed" of the projectile and its lifetime when spawned.
        /// </summary>
        /// <param name="lifetime">Lifetime.</param>
        /// <param name="speed">Speed.</param>
        public virtual void Init(float lifetime, float speed, float damage, bool playSFX = true)
        {
            if (m_Visuals != null)
            {
                m_Visuals.SetActive(true);
            }

            if (m_Trail != null)
            {
                // Clearing the trail keeps a reused pooled instance from drawing a line from where
                // it was last removed.
                m_Trail.Clear();
                m_Trail.time = m_TrailTime;
            }

            for (int i = 0; i < m_Particles.Count; ++i)
            {
                m_Particles[i].Play();
            }

            if (m_Rigidbody == null)
            {
                m_Rigidbody = GetComponent<Rigidbody2D>();
            }

            if (m_Collider == null)
            {
                m_Collider = GetComponentInChildren<Collider2D>();
            }

            m_Collider.enabled = true;

            m_WaitingRemoval = false;
            m_RemovingTrail = false;
            m_Lifetime = lifetime;
            m_Speed = speed;
            m_Damage = damage;

            if (m_VisibilityUpdater != null)
            {
                // Removing before adding leaves a single subscription however often a pooled
                // instance is initialised; DestroyProjectile removes it again.
                m_VisibilityUpdater.BecameInvisible -= DestroyProjectile;
                m_VisibilityUpdater.BecameInvisible += DestroyProjectile;
            }

            m_Direction = new Vector2(transform.up.x, transform.up.y).normalized;

            if (playSFX && m_AppearSFX != null && m_AppearSFX.Length > 0)
            {
                if (m_PanAudio)
                {
                    // Random.Range with ints excludes the upper bound, so any clip in the array
                    // can be picked.
                    AudioManager.Instance.PlayPaningSFX(m_AppearSFX[Random.Range(0, m_AppearSFX.Length)], transform.position.x, 0.1f);
                }
                else
                {
                    AudioManager.Instance.PlaySFX(m_AppearSFX[Random.Range(0, m_AppearSFX.Length)]);
                }
            }
        }

        public virtual void InitPreview(float speed)
        {
            // A preview turns collisions off and sets only speed, trail and particles; lifetime
            // and removal flags keep their previous values.
            m_Collider.enabled = false;
            if (m_DistanceCollider != null)
            {
                m_DistanceCollider.enabled = false;
            }
            m_Speed = speed;

            if (m_Trail != null)
            {
                m_Trail.Clear();
                m_Trail.time = m_TrailTime;
            }

            for (int i = 0; i < m_Particles.Count; ++i)
            {
                m_Particles[i].Play();
            }
        }

        public virtual void ShowDestructionParticles()
        {
            if (!string.IsNullOrEmpty(m_DestroyParticlesKey))
            {
                TelraTia.BBDrift.Common.SelfCleaningParticleSystem particles = InGameServiceLocator.Instance.GetService<RoadObjectPool>().GetParticleSystem(m_DestroyParticlesKey).GetComponent<SelfCleaningParticleSystem>();
                Vector3 position = transform.position;
                // The destruction particles take the projectile's x and y but a fixed depth.
                position.z = -33f;
                particles.transform.position = position;
                if (m_UseGradientForOndestroyedParticles && particles.ParticleSystems.Length > 0)
                {
                    for (int i = 0; i < particles.ParticleSystems.Length; ++i)
                    {
                        var col = particles.ParticleSystems[i].colorOverLifetime;
                        col.color = m_OnDestroyedParticleColor;
                    }
                }
                particles.Play(m_DestroyParticlesKey);
            }
        }

        public virtual void DestroyProjectile()
        {
            if (m_Trail != null)
            {
                // The trail time is cut to TRAIL_REMOVE_TIME and the timer runs for the same 0.15
                // s, so OnTrailRemoved flags removal once the trail has had that long to shrink.
                // The timer only advances from FixedUpdateProjectileComponent, so the projectile
                // must stay in the controller's list until then.
                m_RemovingTrail = true;
                m_Trail.time = TRAIL_REMOVE_TIME;
                if (m_Visuals != null)
                {
                    m_Visuals.SetActive(false);
                }
                m_Collider.enabled = false;
                m_TrailRemovalTimer.Start(m_Trail.time);
                m_TrailRemovalTimer.m_OnDone = OnTrailRemoved;
            }
            else
            {
                m_WaitingRemoval = true;
            }

            if (m_VisibilityUpdater != null)
            {
                m_VisibilityUpdater.BecameInvisible -= DestroyProjectile;
            }

            for (int i = 0; i < m_Particles.Count; ++i)
            {
                m_Particles[i].Stop();
            }
        }

        public virtual void FixedUpdateProjectileComponent(float deltaTime)
        {
            if (m_RemovingTrail)
            {
                RemoveTrailOverTime();
            }
            else if (!m_WaitingRemoval)
            {
                // Stretch mode scales the collider's parent on y so the box spans the whole
                // distance moved this step. For example, box height 0.5, speed 50 and a 0.02 step
                // give distance 1 and yScale 2. At speed 10 the ratio is 0.4, which Max raises to
                // 1, so the box is never shrunk.
                if (m_DistanceCollider != null && m_Collider is BoxCollider2D)
                {
                    float projectileHeight = ((BoxCollider2D)m_Collider).size.y;
                    float distanceToTravel = deltaTime * m_Speed;
                    float yScale = Mathf.Max(1f, distanceToTravel / projectileHeight);

                    m_Collider.transform.parent.localScale = new Vector3(1, yScale, 1);
                }
                else
                {
                    m_Rigidbody.MovePosition(m_Rigidbody.position + m_Direction * deltaTime * m_Speed);
                }
            }
        }

        public void LatePhysicsUpdateProjectileComponent(float deltaTime)
        {
            // Projectiles that are fading or flagged stay put. Those without a distance collider
            // return here because they already moved during the fixed step.
            if (m_RemovingTrail || m_WaitingRemoval || m_DistanceCollider == null)
            {
                return;
            }

            m_Rigidbody.MovePosition(m_Rigidbody.position + m_Direction * deltaTime * m_Speed);
        }

        /// <summary>
        /// Called when the projectile is removed by the projectile controller.
        /// </summary>
        public virtual void OnProjectileRemoved() { }

        // ----------------------------------------
        // PRIVATE METHODS

        protected virtual void OnTriggerEnter2D(Collider2D other)
        {
            // Trigger hits are passed to the CollisionMediator together with this projectile's own
            // collider; the Do* handlers of this class are all empty.
            SingletonComponent<CollisionMediator>.Instance.AddTriggerEnter2D(m_Collider, other);
        }

        protected void RemoveTrailOverTime()
        {
            if (m_TrailRemovalTimer != null)
            {
                // m_OnDone was set to OnTrailRemoved in DestroyProjectile, and this update is the
                // only place the timer advances.
                m_TrailRemovalTimer.Update();
            }
        }

        protected void OnTrailRemoved()
        {
            // Clearing m_RemovingTrail takes the projectile off the fade path, and the controller
            // then sees m_WaitingRemoval and releases it.
            m_WaitingRemoval = true;
            m_RemovingTrail = false;
        }

#region ICollisionHandler
        public virtual CollisionMediator.eColliderType ColliderType()
        {
            return CollisionMediator.eColliderType.PROJECTILE;
        }

         public Collider2D Collider()
        {
            return m_Collider;
        }

         public GameObject GameObject()
        {
            return gameObject;
        }

        public void DoCollisionEnter(ICollisionHandler other, Collision2D collisionInfo) { }
        public void DoCollisionEnterNoDamage(ICollisionHandler other, Collision2D collisionInfo) { }
        public void DoCollisionStay(ICollisionHandler other, Collision2D collisionInfo) { }
        public void DoCollisionStayNoDamage(ICollisionHandler other, Collision2D collisionInfo) { }
        public void DoCollisionExit(ICollisionHandler other, Collision2D collisionInfo) { }
        public void DoCollisionExitNoDamage(ICollisionHandler other, Collision2D collisionInfo) { }

        public void DoTriggerEnter(ICollisionHandler other) { }
        public void DoTriggerEnterNoDamage(ICollisionHandler other) { }
        public void DoTriggerStay(ICollisionHandler other) { }
        public void DoTriggerStayNoDamage(ICollisionHandler other) { }
        public void DoTriggerExit(ICollisionHandler other) { }
        public void DoTriggerExitNoDamage(ICollisionHandler other) { }
        #endregion
    } // end of class
} // namespace
