/*
 * Runs a laser projectile in two phases. A harmless warning beam grows and widens first, and the
 * damaging beam takes over once elapsed time passes the warning time. Each fixed update prunes
 * stale hit timers and recomputes length and width, with the target length taken from raycasts
 * against indestructible walls. Hits arrive through LaserCollider callbacks and are rate limited
 * per collider before going to the CollisionMediator. An Init overload must run first, resetting
 * state for pooled reuse; removal stops the looping sound and fires OnLaserDone once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.ExecutionOrder;

namespace TelraTia.BBDrift.GameScene
{
    public class LaserComponent : ProjectileComponent
    {
        #region Public Properties
        /// <summary>
        /// Action called when laser component is done
        /// </summary>
        public Action<LaserComponent> OnLaserDone { get; set; }
        #endregion

        private const string INDESTRUCITBLE_WALL_LAYER = "IndestructibleWall";
        private const string INDESTRUCITBLE_NON_WALL_LAYER = "IndestructibleNonWall";

        /// <summary>
        /// The longest beam, also used as the length when no wall is hit; the two times are the
        /// widen-in duration and the final shrink-out window, in seconds.
        /// </summary>
        protected const float MAX_BEAM_LENGTH = 50f;
        protected const float SCALE_IN_TIME = 0.2f;
        protected const float DISABLE_TIME = 0.07f;
        private const float MIN_DELAY_BETWEEN_PARTICLES = 0.3f;

        [SpaceAttribute]
        [SerializeField]
        private int m_HitsPerSecond = 1;
        [SerializeField]
        protected float m_BeamVisualScaler = 1f;

        [Tooltip("Beam width including visual padding")]
        [SerializeField]
        protected float m_BeamWidth;
        [SerializeField]
        private float m_WarningTime = 0.5f;
        [SerializeField]
        private LaserBeamVisual m_WarningVisual;
        [SerializeField]
        private LaserBeamVisual m_BeamVisual;
        [SerializeField]
        private LaserBeamVisual m_SecondaryWarningVisual;
        [SerializeField]
        private LaserBeamVisual m_SecondaryBeamVisual;
        [SerializeField]
        private LaserCollider m_BeamCollider;
        [SerializeField]
        private LaserCollider m_SecondaryBeamCollider;

        /// <summary>
        /// Lifetime at Init, adjusted by ExtendByDuration, so that total minus remaining lifetime
        /// gives the elapsed time.
        /// </summary>
        private float m_TotalTime;
        private float m_TimeBetweenDamageHits;
        /// <summary>
        /// Time accumulated per collider since its last reported hit; a key being present also
        /// marks that collider's enter as handled.
        /// </summary>
        private Dictionary<Collider2D, float> m_TimeSinceLastDamageHit = new Dictionary<Collider2D, float>();
        protected float m_CurrentBeamLength;
        private float m_TargetBeamLength;
        private float m_CurrentBeamWidth;
        private int m_LayerMask;
        private Vector3 m_WidthOffset;
        private Vector3 m_FiringLocationRotation = Vector3.zero;
        private bool m_CanShowParticles = true;
        private BBDriftTimer m_ParticleDelayTimer = new BBDriftTimer(MIN_DELAY_BETWEEN_PARTICLES);
        private bool m_HasPlayedSFX;

        [SerializeField]
        private AudioClip m_StartSFX;
        [SerializeField]
        private AudioClip m_LoopSFX;
        [SerializeField]
        private AudioClip m_EndSFX;

        private PhysicsUpdateController m_PhysicsUpdater;
        private PhysicsUpdateController PhysicsUpdater
        {
            get
            {
                if(m_PhysicsUpdater == null)
                {
                    m_PhysicsUpdater = InGameServiceLocator.Instance.GetService<PhysicsUpdateController>();
                }

                return m_PhysicsUpdater;
            }
        }

        private LaserBeamVisual m_CurrentWarningVisual;
        private LaserBeamVisual m_CurrentBeamVisual;

        /// <summary>
        /// Zero right after Init, since m_TotalTime is set to m_Lifetime there, and it grows as
        /// m_Lifetime is reduced.
        /// </summary>
        private float ElapsedTime
        {
            get
            {
                return m_TotalTime - m_Lifetime;
            }
        }

        private void Awake()
        {
            m_BeamCollider.TriggerEnter += OnTriggerEnter2DLaserComponent;
            m_BeamCollider.TriggerStay += OnTriggerStay2DLaserComponent;

            if(m_SecondaryBeamCollider != null)
            {
                m_SecondaryBeamCollider.TriggerEnter += OnTriggerEnter2DLaserComponent;
                m_SecondaryBeamCollider.TriggerStay += OnTriggerStay2DLaserComponent;
            }

            // Wall casts hit only the IndestructibleWall layer, so other colliders don't shorten
            // the beam.
            m_LayerMask = 1 << LayerMask.NameToLayer(INDESTRUCITBLE_WALL_LAYER);
            m_WidthOffset = new Vector3(m_BeamWidth / 2f, 0f, 0f);
            // Computed once here, so changes to m_HitsPerSecond after Awake have no effect.
            m_TimeBetweenDamageHits = 1f / m_HitsPerSecond;
        }

        private void Update()
        {
            // Runs every frame so the particle cooldown started in ShowDestructionParticles can
            // finish and call EnableShowingParticles.
            m_ParticleDelayTimer.Update();
        }

        private void OnDestroy()
        {
            m_BeamCollider.TriggerEnter -= OnTriggerEnter2DLaserComponent;
            m_BeamCollider.TriggerStay -= OnTriggerStay2DLaserComponent;
            m_ParticleDelayTimer.m_OnDone = null;

            if(m_SecondaryBeamCollider != null)
            {
                m_SecondaryBeamCollider.TriggerEnter -= OnTriggerEnter2DLaserComponent;
                m_SecondaryBeamCollider.TriggerStay -= OnTriggerStay2DLaserComponent;
            }
        }

        public override void Init(float lifetime, float speed, float damage, bool playSFX)
        {
            base.Init(lifetime, speed, damage, playSFX);

            m_HasPlayedSFX = false;

            m_TotalTime = m_Lifetime;
            // Removing the handler before adding it keeps a single subscription when a pooled
            // laser is initialised again.
            m_ParticleDelayTimer.m_OnDone -= EnableShowingParticles;
            m_ParticleDelayTimer.m_OnDone += EnableShowingParticles;
            m_CanShowParticles = true;

            // Damage stays off until UpdateBeamVisuals sees the warning time pass.
            m_Collider.enabled = false;

            m_CurrentBeamLength = 0f;
            m_CurrentBeamWidth = 0f;

            // The secondary visuals are hidden here and InitVisuals hides the primary ones, so
            // nothing shows until the first update.
            SwitchToPrimaryVisual();
            InitVisuals();

            m_TimeSinceLastDamageHit.Clear();
        }

        public void Init(float lifetime, float speed, float damage, float warningTime)
        {
            base.Init(lifetime, speed, damage, true);

            // Zero or negative keeps the current m_WarningTime. A positive value is stored in the
            // field, so it also applies to later Init calls.
            if(warningTime > 0f)
            {
                m_WarningTime = warningTime;
            }

            m_ParticleDelayTimer.m_OnDone -= EnableShowingParticles;
            m_ParticleDelayTimer.m_OnDone += EnableShowingParticles;
            m_CanShowParticles = true;

            m_HasPlayedSFX = false;

            m_TotalTime = m_Lifetime;

            m_Collider.enabled = false;

            m_CurrentBeamLength = 0f;
            m_CurrentBeamWidth = 0f;

            SwitchToPrimaryVisual();
            InitVisuals();

            m_TimeSinceLastDamageHit.Clear();
        }

        private void InitVisuals()
        {
            m_WarningVisual.UpdateDimensions(m_CurrentBeamLength, m_CurrentBeamWidth);
            m_BeamVisual.UpdateDimensions(m_CurrentBeamLength, m_CurrentBeamWidth);

            m_WarningVisual.gameObject.SetActive(false);
            m_BeamVisual.gameObject.SetActive(false);

            if(m_SecondaryWarningVisual != null)
            {
                m_SecondaryWarningVisual.UpdateDimensions(m_CurrentBeamLength, m_CurrentBeamWidth);
                m_SecondaryWarningVisual.gameObject.SetActive(false);
            }

            if(m_SecondaryBeamVisual != null)
            {
                m_SecondaryBeamVisual.gameObject.SetActive(false);
                m_SecondaryBeamVisual.UpdateDimensions(m_CurrentBeamLength, m_CurrentBeamWidth);
            }
        }

        /// <summary>
        /// Keys are copied first because removing from a dictionary while enumerating it throws.
        /// Colliders that are now disabled or inactive lose their timer, so when they return they
        /// go through the enter path again.
        /// </summary>
        public override void FixedUpdateProjectileComponent(float deltaTime)
        {
            List<Collider2D> timedObjects = new List<Collider2D>(m_TimeSinceLastDamageHit.Keys);

            for(int i = 0; i < timedObjects.Count; i++)
            {
                if(!timedObjects[i].enabled || !timedObjects[i].gameObject.activeSelf)
                {
                    m_TimeSinceLastDamageHit.Remove(timedObjects[i]);
                }
            }

            UpdateBeamVisuals(deltaTime);
        }

        public override void OnProjectileRemoved()
        {
            base.OnProjectileRemoved();
            // Uses the same key as PlayLoopingSFX in UpdateBeamVisuals, so each instance stops
            // only its own loop.
            AudioManager.Instance.StopLoopingSFX(GetType().Name + GetInstanceID());
            m_HasPlayedSFX = false;
            if(OnLaserDone != null)
            {
                // The callback is cleared before it runs, so it fires once per assignment even if
                // the handler assigns a new one.
                Action<LaserComponent> onLaserBlock = OnLaserDone;
                OnLaserDone = null;
                onLaserBlock(this);
            }
            m_TimeSinceLastDamageHit.Clear();
        }

        public void ExtendByDuration(float duration)
        {
            // Replaces the remaining lifetime with the given duration while keeping elapsed time
            // unchanged. A total of 5 with 2 left (elapsed 3), given 4, becomes total 7 with
            // lifetime 4, and elapsed is still 3.
            m_TotalTime += duration - m_Lifetime;
            m_Lifetime = duration;
        }

        /// <summary>
        /// Kills the laser at its next fixed update
        /// </summary>
        public void Kill()
        {
            m_Lifetime = 0f;
        }

        public void SwitchToPrimaryVisual()
        {
            // Only the references change and the secondary objects are hidden; UpdateBeamVisuals
            // activates whichever pair is current.
            m_CurrentWarningVisual = m_WarningVisual;
            m_CurrentBeamVisual = m_BeamVisual;

            if(m_SecondaryWarningVisual != null)
            {
                m_SecondaryWarningVisual.gameObject.SetActive(false);
            }

            if(m_SecondaryBeamVisual != null)
            {
                m_SecondaryBeamVisual.gameObject.SetActive(false);
            }
        }

        public void SwitchToSecondaryVisual()
        {
            m_CurrentWarningVisual = m_SecondaryWarningVisual;
            m_CurrentBeamVisual = m_SecondaryBeamVisual;

            m_WarningVisual.gameObject.SetActive(false);
            m_BeamVisual.gameObject.SetActive(false);
        }

        public override void ShowDestructionParticles()
        {
            // Allows at most one particle burst per MIN_DELAY_BETWEEN_PARTICLES, and the timer's
            // callback reopens the gate.
            if(m_CanShowParticles)
            {
                m_CanShowParticles = false;
                m_ParticleDelayTimer.Start(MIN_DELAY_BETWEEN_PARTICLES);
                base.ShowDestructionParticles();
            }
        }

        public override CollisionMediator.eColliderType ColliderType()
        {
            return CollisionMediator.eColliderType.PROJECTILE_BEAM;
        }

        protected void OnTriggerEnter2DLaserComponent(Collider2D other)
        {
            // First contact runs the base trigger handling and starts this collider's timer at
            // zero. A repeat enter from a collider already tracked counts as a stay instead.
            if(!m_TimeSinceLastDamageHit.ContainsKey(other))
            {
                base.OnTriggerEnter2D(other);
                m_TimeSinceLastDamageHit[other] = 0f;
            }
            else
            {
                OnTriggerStay2DLaserComponent(other);
            }
        }

        protected void OnTriggerStay2DLaserComponent(Collider2D other)
        {
            // A stay from an untracked collider logs a warning and starts its timer at zero,
            // skipping the base enter handling.
            if(!m_TimeSinceLastDamageHit.ContainsKey(other))
            {
                Debug.LogWarningFormat("Trigger stay with NO trigger enter between {0} and {1}", other.name, name);
                m_TimeSinceLastDamageHit[other] = 0f;
            }

            // Adds one physics step per stay call. With a 0.25 interval and a 0.02 step, the 13th
            // call reaches 0.26 and reports a hit, and then the count restarts.
            m_TimeSinceLastDamageHit[other] += PhysicsUpdater.FixedDeltaTime;

            if(m_TimeSinceLastDamageHit[other] >= m_TimeBetweenDamageHits)
            {
                m_TimeSinceLastDamageHit[other] = 0f;
                SingletonComponent<CollisionMediator>.Instance.AddTriggerStay2D(m_Collider, other);
            }
        }

        private void UpdateBeamVisuals(float deltaTime)
        {
            if(!m_Collider.enabled)
            {
                // Once on, the collider stays enabled for the rest of this life; only Init turns
                // it off.
                m_Collider.enabled = ElapsedTime > m_WarningTime;
            }

            // Make beam follow its firer
            if(FollowTransform != null)
            {
                transform.up = FollowTransform.up;
                transform.position = FollowTransform.position;
            }

            // Keeps only the z rotation so the beam stays flat in the 2D plane even if the
            // followed transform is tilted.
            m_FiringLocationRotation = transform.localEulerAngles;
            m_FiringLocationRotation.x = 0f;
            m_FiringLocationRotation.y = 0f;
            transform.localEulerAngles = m_FiringLocationRotation;

            m_TargetBeamLength = CalculateTargetBeamLength();

            // Fade in warning
            if(ElapsedTime < m_WarningTime)
            {
                m_CurrentWarningVisual.gameObject.SetActive(true);
                m_CurrentBeamVisual.gameObject.SetActive(false);

                // Length grows from the primary warning visual's length, and both warning visuals
                // get the same dimensions, so which one is shown doesn't matter. Width here is a 0
                // to 1 ramp over SCALE_IN_TIME, not the beam width.
                m_CurrentBeamLength = CalculateBeamLength(m_WarningVisual.CurrentLength, deltaTime);
                m_CurrentBeamWidth = Mathf.Clamp01(ElapsedTime / SCALE_IN_TIME);

                m_WarningVisual.UpdateDimensions(m_CurrentBeamLength, m_CurrentBeamWidth);

                if(m_SecondaryWarningVisual != null)
                {
                    m_SecondaryWarningVisual.UpdateDimensions(m_CurrentBeamLength, m_CurrentBeamWidth);
                }

            }
            // Enable damage after warning to avoid instant death if too close
            else
            {
                if(!m_HasPlayedSFX)
                {
                    m_HasPlayedSFX = true;
                    AudioManager.Instance.PlayLoopingSFX(GetType().Name + GetInstanceID(), m_StartSFX, m_LoopSFX, m_EndSFX, 1f, false);
                }
                m_CurrentWarningVisual.gameObject.SetActive(false);
                m_CurrentBeamVisual.gameObject.SetActive(true);

                // InitVisuals zeroed the primary beam visual, so the damaging beam regrows from
                // length 0 after the warning.
                m_CurrentBeamLength = CalculateBeamLength(m_BeamVisual.CurrentLength, deltaTime);
                m_CurrentBeamWidth = CalculateBeamWidth();

                m_BeamVisual.UpdateDimensions(m_CurrentBeamLength, m_CurrentBeamWidth);

                if(m_SecondaryBeamVisual != null)
                {
                    m_SecondaryBeamVisual.UpdateDimensions(m_CurrentBeamLength, m_CurrentBeamWidth);
                }

                // Particles run only once the beam has reached its target length, and stop while
                // it is still growing.
                m_CurrentBeamVisual.PlayParticles(Mathf.Approximately(m_CurrentBeamLength, m_TargetBeamLength));
            }
        }

        /// <summary>
        /// Casts from the centre and from each edge. An edge result wins only if it is shorter than
        /// the centre by more than three quarters of the beam width. With width 2, a centre of 20
        /// and a left of 18.9 keeps 20, while a left of 17 gives 17.
        /// </summary>
        private float CalculateTargetBeamLength()
        {
            float leftBeamCast = BeamCast(transform.position - m_WidthOffset);
            float centerBeamCast = BeamCast(transform.position);
            float rightBeamCast = BeamCast(transform.position + m_WidthOffset);

            float closestBeamCast = Mathf.Min(leftBeamCast, centerBeamCast, rightBeamCast);

            float beamCastDiff = Mathf.Abs(centerBeamCast - closestBeamCast);

            return beamCastDiff > m_BeamWidth * 0.75f ? closestBeamCast : centerBeamCast;
        }

        private float BeamCast(Vector3 startPos)
        {
            // A miss within MAX_BEAM_LENGTH returns that maximum, so a beam with no wall ahead is
            // 50 units long.
            RaycastHit2D rayCastHit = Physics2D.Raycast(startPos, transform.up, MAX_BEAM_LENGTH, m_LayerMask);

            if(rayCastHit.collider != null)
            {
                Debug.DrawRay(transform.position, transform.TransformDirection(Vector3.forward) * rayCastHit.distance, Color.yellow);
                return rayCastHit.distance;
            }
            else
            {
                return MAX_BEAM_LENGTH;
            }
        }

        private float CalculateBeamLength(float currentLength, float deltaTime)
        {
            // Grows toward the target at m_Speed units per second but drops at once if the target
            // shrinks: a current length of 10 with a target of 8 returns 8.
            return Mathf.Clamp(currentLength + m_Speed * deltaTime, 0f, m_TargetBeamLength);
        }

        private float CalculateBeamWidth()
        {
            float time = 0f;

            // While more than DISABLE_TIME of lifetime remains, the width ramps up from the end of
            // the warning; after that it scales with the remaining lifetime. With beam width 1.5,
            // scaler 1 and 0.035 seconds left, the factor is 0.5 and the width 0.75.
            if(ElapsedTime < m_TotalTime - DISABLE_TIME)
            {
                time = Mathf.Clamp01((ElapsedTime - m_WarningTime) / SCALE_IN_TIME);
            }
            else
            {
                time = Mathf.Clamp01(m_Lifetime / DISABLE_TIME);
            }

            return m_BeamWidth * m_BeamVisualScaler * time;
        }

        private void EnableShowingParticles()
        {
            m_CanShowParticles = true;
        }
    }
}
