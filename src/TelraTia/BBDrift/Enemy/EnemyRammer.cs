/*
 * Runs one enemy car that, under a RammerCoordinator, moves through a chain of attack states:
 * charging up with growing sparks, showing an aimed warning, ramming the player, a short
 * post-attack delay, then returning. The coordinator calls SetTargetPosition every step; that call
 * steers the car and advances the timer of the current state, and the timer callbacks chain
 * CHARGING_UP to WARNING to ATTACKING. A player collision during the later states costs one health
 * point and leads to OnHit plus an early return, or to OnDeath. OnPhysicsUpdate drives the intro
 * chase toward FollowTarget and, once dead, waits for the car to leave the camera area before
 * handing it back to the object pool. A cliff trigger tweens the car down to nothing and then
 * kills it.
 */
using System.Collections.Generic;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.ExecutionOrder;
using TelraTia.BBDrift.GameEvents;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.GameScene.Cameras;
using TelraTia.BBDrift.Timeline;
using TelraTia.BBDrift.VFX;
using DG.Tweening;
using UnityEngine;

namespace TelraTia.BBDrift.Enemy
{
    /// <summary>
    /// Registers with the PhysicsUpdateController in Initialize so OnPhysicsUpdate runs, and
    /// unregisters when it goes back to the pool or is destroyed.
    /// </summary>
    public class EnemyRammer : EnemyChaser, IPhysicsUpdate
    {
        /// <summary>
        /// ChangeState runs extra setup only on entering CHARGING_UP, WARNING, ATTACKING or
        /// RETURNING; the other states are plain labels.
        /// </summary>
        public enum eAttackState
        {
            WAITING_FOR_TRIGGER, // Hasn't yet received a "NextToAttack" command from the Coordinator.
            NEXT_TO_ATTACK,      // No target has been set yet, so it doesn't know if it should pause at the beginning.
            CHARGING_UP,         // It has a target, and should split from the group while it charges up.
            WARNING,             // After charging up, it generates an attack warning, pulses a few times and then attacks.
            ATTACKING,           // Once it's done the warning pulses, it moves fast towards the the target position (target position + player velocity).
            ATTACK_END_DELAY,    // Any clean-up from hitting something before it retreats should be done in this state.
            RETURNING,           // Once the warning ends, it helps find another attack.
            /// <summary>
            /// Set by OnDeath and ForceRemove; SetTargetPosition and AvoidOtherUnits ignore a unit
            /// in this state.
            /// </summary>
            DEAD,
        }

        /// <summary>
        /// Avoidance probes look-ahead times from 0.05 s upward in 0.05 s steps until 0.5 s, about
        /// ten probes.
        /// </summary>
        protected const float AVOIDANCE_MAX_LOOKAHEAD_TIME = .5f;
        protected const float AVOIDANCE_TIME_INCREMENT = 0.05f;
        /// <summary>
        /// Explosion i at the death anchors starts after i * 0.125 s, so the third anchor fires at
        /// 0.25 s.
        /// </summary>
        protected const float DEATH_PARTICLE_DELAY = 0.125f;
        private const string WARNING_SPARKS_PARTICLE_KEY = "Particles/LoopingSparks";
        /// <summary>
        /// Sparks start at 20% of the prefab's emission on the first charge update and grow to 100%
        /// as the charge ends.
        /// </summary>
        private const float MIN_SPARKS_RATIO = 0.2f;

        /// <summary>
        /// The intro seeds velocity at 70% of the player's vertical speed, loses speed to drift
        /// friction when sliding sideways, and turns at up to 3 radians per second.
        /// </summary>
        protected const float INTRO_START_SPEED = 0.7f;
        protected const float INTRO_MAX_DRIFT_FRICTION = 0.01f;
        protected const float INTRO_MAX_ROTATION_SPEED = 3.0f;

        /// <summary>
        /// Cliff durations are divided by the player's speed relative to the starting car speed, so
        /// a faster player gives a faster fall.
        /// </summary>
        protected const float RAMMER_CLIFF_JUMP_DURATION = 0.25f;
        protected const float RAMMER_CLIFF_FALLING_DURATION = 0.65f;
        protected const float RAMMER_CLIFF_JUMP_SCALE = 1.05f;
        protected const float RAMMER_CLIFF_MIN_ROTATION = 5f;
        protected const float RAMMER_CLIFF_MAX_ROTATION = 15f;

        [SerializeField] protected RammerCoordinator.eRammerType m_RammerType;

        [SerializeField] protected AlriLix m_Visual;
        [SerializeField] protected string[] m_DamageStateSpriteIds;

        [Space]
        [SerializeField] protected List<Transform> m_DeathExplosionAnchors;

        [SerializeField] protected RammerWarning m_Warning;
        [SerializeField] protected Animator m_Shadow;

        [Space]
        [SerializeField] protected ElectricityDamageEffect m_DamageEffect;
        /// <summary>
        /// Added to the damage effect's TargetActive on every hit; Initialize, OnDeath and
        /// ForceRemove reset it to 0.
        /// </summary>
        [SerializeField] protected int m_DamageBoltsPerHit = 3;

        [Space]
        [Header("SFX")]
        [SerializeField] protected AudioClip m_ChargeSFX;
        [SerializeField] protected AudioClip m_WarningSFX;
        [SerializeField] protected AudioClip m_OnHitSFX;

        [SerializeField] protected TireTracks m_TireTracks;

        [Space]
        [SerializeField] protected float m_Acceleration = 0.8f;

        protected eAttackState m_State = eAttackState.WAITING_FOR_TRIGGER;
        /// <summary>
        /// Knock-back force set by a player collision; UpdateImpulse applies it and shrinks it by
        /// 0.02 to the power of delta time, so about 2% is left after one second.
        /// </summary>
        protected Vector2 m_Impulse = Vector2.zero;

        /// <summary>
        /// Start times are replaced from the config in Initialize, and these timers only advance
        /// inside SetTargetPosition, so they stand still while no coordinator feeds target
        /// positions.
        /// </summary>
        protected BBDriftTimer m_ChargeTimer = new BBDriftTimer(0f, true);
        protected BBDriftTimer m_WarningTimer = new BBDriftTimer(0f, true);
        protected BBDriftTimer m_AttackEndTimer = new BBDriftTimer(0f, true);

        /// <summary>
        /// Set when an avoidance correction is made and cleared at the end of SetTargetPosition.
        /// While it is set, another AvoidOtherUnits call only probes the shortest look-ahead before
        /// stopping.
        /// </summary>
        protected bool m_HasAvoidedUnit = false;

        /// <summary>
        /// Pooled looping sparks taken on the first CHARGING_UP and kept for later charges until
        /// ReturnLoopingParticleSystems gives them back.
        /// </summary>
        protected ParticleSystem m_ChargingSparks;
        /// <summary>
        /// The prefab's own emission rate, read when the sparks are taken, so it can be restored
        /// before release.
        /// </summary>
        protected float m_SparksMaxEmission;

        /// <summary>
        /// Rolled again each time the car enters CHARGING_UP.
        /// </summary>
        protected bool m_IsAttackingPlayer;
        /// <summary>
        /// Null until the coordinator sets it through AttackingX; cleared on RETURNING and in
        /// Initialize.
        /// </summary>
        protected float? m_AttackingPositionX;
        protected Transform m_FollowTarget;
        /// <summary>
        /// Set from a rammer trigger's Pause flag; it freezes the charge and warning timers but not
        /// the attack-end timer.
        /// </summary>
        protected bool m_IsStalling = false;

        protected int m_DamageToPlayer;

        protected PhysicsUpdateController m_PhysicsUpdater;
        /// <summary>
        /// Guards against registering twice with the physics updater when a pooled car is
        /// initialized again.
        /// </summary>
        protected bool m_PhysicsRegistered = false;

        protected float m_PreviousDistanceToPlayer = 0f;
        /// <summary>
        /// Reset in Initialize and set once the car gets above FollowTarget; both intro paths stop
        /// after that.
        /// </summary>
        [SerializeField] protected bool m_HasCompletedIntro;

        public string ObjectPoolID { get; set; }
        public RammerCoordinator MasterCoordinator { private get; set; }

        public eAttackState State { get { return m_State; } }
        public Vector2 Velocity { get { return m_Velocity; } }
        public bool IsAttackingPlayer { get { return m_IsAttackingPlayer; } }
        public RammerCoordinator.eRammerType RammerType { get { return m_RammerType; } }
        /// <summary>
        /// Positive while this car's top edge is below the player's rear edge; a player bottom at y
        /// 10 and a rammer top at y 8 give 2.
        /// </summary>
        public float BehindPlayerDistance { get { return m_PlayerCar.Collider.bounds.min.y - m_Collider.bounds.max.y; } }
        /// <summary>
        /// Distance from the pivot up to the top edge of the collider, used to place the front
        /// bumper at the stop point.
        /// </summary>
        public float FrontBumperOffset { get { return Collider().bounds.max.y - transform.position.y; } }
        public float PreviousDistanceToPlayer { get { return m_PreviousDistanceToPlayer; } set { m_PreviousDistanceToPlayer = value; } }

        public bool HasCompletedIntro { get { return m_HasCompletedIntro; } }
        
        public float? AttackingX
        {
            get { return m_AttackingPositionX; }
            set { m_AttackingPositionX = value; }
        }

        /// <summary>
        /// Without a coordinator, for example after the car was released to the pool, it logs a
        /// warning and falls back to 20.
        /// </summary>
        public int DamageToPlayer
        {
            get
            {
                if (MasterCoordinator != null)
                {
                    return MasterCoordinator.AttributeData.DamageAmountOnCollision;
                }

                Debug.LogWarning("Enemy rammer dealt damage but its MasterCoordinator is null! Returning default 20 damage");
                return 20;
            }
        }

        /// <summary>
        /// Local point on the bottom edge of the box collider, with z at 0.1. A box height of 2 and
        /// a world y scale of 1.5 give y = -1.5. It needs the collider to be a BoxCollider2D.
        /// </summary>
        protected Vector3 SparkPosition
        {
            get { return new Vector3(0f, Collider().transform.lossyScale.y * (-((BoxCollider2D)Collider()).size.y / 2f), 0.1f); }
        }

        protected Vector3 AttackExplosionPosition
        {
            // Local origin with z at 0.1; ChangeState turns it into a world point with
            // TransformPoint.
            get { return new Vector3(0f, 0f, 0.1f); }
        }

        public Animator Shadow
        {
            get { return m_Shadow; }
        }

        public Transform FollowTarget
        {
            get { return m_FollowTarget; }
            // Clearing the target ends the intro visuals: tire marks are shown with zero bank and
            // the TimelineFade alpha is set back to 1, which requires that component on the
            // object.
            set
            {
                if(value == null)
                {
                    m_TireTracks.ShowTireMarks(0.0f, true);
                    gameObject.GetComponent<TimelineFade>().Alpha = 1.0f;
                }

                m_FollowTarget = value;
            }
        }

        /// <summary>
        /// Timer callbacks are hooked once here, so pooled reuse through Initialize keeps them
        /// without adding them again.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            m_ChargeTimer.m_OnUpdate += OnChargeTimerUpdate;
            m_ChargeTimer.m_OnDone += OnChargeTimerDone;
            m_WarningTimer.m_OnUpdate += OnWarningTimerUpdate;
            m_WarningTimer.m_OnDone += OnWarningTimerDone;
            m_AttackEndTimer.m_OnDone += OnAttackDelayComplete;

            // Without a FlowManager instance, a random generator is seeded from the spawn
            // position's hash.
            if (FlowManager.IsInstanceNull)
            {
                m_Random = new SeededRandom.Random(transform.position.GetHashCode());
            }

            m_DamageFlash.InitFlash(false);

            m_PhysicsUpdater = InGameServiceLocator.Instance.GetService<PhysicsUpdateController>();
        }

        public void OnPhysicsUpdate()
        {
            // The dead car still gets its knock-back impulse. It is released only when every death
            // anchor has lost its explosion children and the car is at least one full camera
            // height (twice orthographicSize) from the camera's centre.
            if (gameObject.activeSelf && m_State == eAttackState.DEAD)
            {
                UpdateImpulse();
                var camera = CameraManager.Instance.MainCamera;
                // With orthographicSize 5 and the camera at y 100, release happens at y <= 90 or y
                // >= 110.
                float boundSize = camera.orthographicSize * 2f;
                float camY = camera.transform.position.y;
                bool finishedExplosions = true;
                m_DeathExplosionAnchors.ForEach(x => finishedExplosions = finishedExplosions && x.childCount == 0);
                if(finishedExplosions && (transform.position.y <= camY - boundSize || transform.position.y >= camY + boundSize))
                {
                    // The coordinator link is dropped before pooling so later callbacks on this
                    // car don't reach the old coordinator.
                    MasterCoordinator = null;
                    gameObject.SetActive(false);
                    m_RoadObjectPool.ReleaseEnemyCar(ObjectPoolID, this);

                    if (m_PhysicsRegistered)
                    {
                        m_PhysicsUpdater.UnregisterBehaviour(this);
                        m_PhysicsRegistered = false;
                    }
                }
            }
            else if (gameObject.activeSelf && FollowTarget != null && !HasCompletedIntro && Vector2.Distance(transform.position, FollowTarget.position) > 1f)
            {
                // Intro chase runs while a target is followed, the intro isn't finished and the
                // car is more than 1 unit away. Passing above the target ends the intro.
                if(transform.position.y > FollowTarget.position.y)
                {
                    m_HasCompletedIntro = true;
                    return;
                }
                float playerSpeed = m_PlayerCar.VerticalSpeed;
                // First intro step from rest: with a player speed of 10 the car starts at 7 along
                // its facing.
                if (m_Velocity.sqrMagnitude == 0f)
                {
                    m_Velocity = transform.up * playerSpeed * INTRO_START_SPEED;
                }

                // Turns at most 3 radians per second toward the target, then drops any x or y tilt
                // so only z rotation remains.
                transform.up = Vector3.RotateTowards(transform.up, (FollowTarget.position - transform.position).normalized, INTRO_MAX_ROTATION_SPEED * Time.deltaTime, 1f);
                transform.localEulerAngles = new Vector3(0f, 0f, transform.localEulerAngles.z);

                

                //Drift movement

                float driftTorion = Mathf.Clamp01(Vector2.Dot(m_Velocity.normalized, transform.up));
                // Velocity aligned with the heading keeps a factor of 1. Sideways or backward
                // motion falls toward 0.01 per second. Raising to delta time keeps it per second:
                // alignment 0.5 gives 0.505 per second, about 0.986 for a 0.02 s frame.
                float currentDriftFriction = Mathf.Lerp(INTRO_MAX_DRIFT_FRICTION, 1f, driftTorion);
                currentDriftFriction = Mathf.Pow(currentDriftFriction, Time.deltaTime);
                m_Velocity *= currentDriftFriction;

                // Thrust along the heading is m_Acceleration times the player's speed per second;
                // 0.8 and 10 give 8.
                float targetVelocity = m_Acceleration * playerSpeed;
                m_Velocity += targetVelocity * Time.deltaTime * (Vector2)transform.up;

                // Y at which the front bumper sits AttackerDistanceToPlayerY behind the player's
                // rear; a negative distance means the car has gone past it.
                float playerBumpStopPoint = m_PlayerCar.Collider.bounds.min.y - m_Config.AttackerDistanceToPlayerY;
                playerBumpStopPoint -= FrontBumperOffset;
                var distanceFromStopDestination = playerBumpStopPoint - transform.position.y;

                var xDistanceFromPlayer = Mathf.Abs(m_PlayerCar.transform.position.x - transform.position.x);

                // Only when the car is within one player width sideways is the upward speed capped
                // at the player's speed plus the (negative) overshoot, but not below 0. At speed
                // 10 and 2 units past, the cap is 8.
                if (distanceFromStopDestination < 0)
                {
                    // We really only want to keep up if we're on the players tail, so only do it if we're in range.
                    if (xDistanceFromPlayer < m_PlayerCar.Collider.bounds.size.x)
                    {
                        m_Velocity.y = Mathf.Max(Mathf.Min((m_PlayerCar.VerticalSpeed + distanceFromStopDestination), m_Velocity.y), 0);
                    }
                }

                // Total speed is capped at the player's vertical speed, keeping the direction.
                m_Velocity = m_Velocity.normalized * Mathf.Min(m_Velocity.magnitude, playerSpeed);
                m_RigidBody.velocity = m_Velocity;
            }
        }

        protected void Update()
        {
            // Same condition as the intro branch. Bank is 0 when the car moves along its facing, 1
            // sideways and up to 2 backwards, and it drives the tire mark strength.
            if (gameObject.activeSelf && FollowTarget != null && !m_HasCompletedIntro && Vector2.Distance(transform.position, FollowTarget.position) > 1f)
            {
                float bank = 1f - Vector2.Dot(m_Velocity.normalized, transform.up);
                
                m_TireTracks.ShowTireMarks(bank, true);
            }
        }

        /// <summary>
        /// Gives back the sparks, unregisters from physics updates if registered, and drops the
        /// coordinator.
        /// </summary>
        protected void OnDestroy()
        {
            ReturnLoopingParticleSystems();

            if (m_PhysicsUpdater != null && m_PhysicsRegistered)
            {
                m_PhysicsUpdater.UnregisterBehaviour(this);
            }

            MasterCoordinator = null;
        }

        /// <summary>
        /// Runs on every spawn from the pool. It turns visuals back on, reloads timer durations
        /// from the config, resets state, intro, damage effect, attack x and velocity, and
        /// registers for physics updates once.
        /// </summary>
        public override void Initialize(int health, PlayerCar playerCar, EnemyConfig enemyConfig, SeededRandom.Random random)
        {
            base.Initialize(health, playerCar, enemyConfig, random);

            m_Visual.gameObject.SetActive(true);
            m_Shadow.gameObject.SetActive(true);

            m_ChargeTimer.StartTime = m_Config.AttackChargeTime;
            m_WarningTimer.StartTime = m_Config.AttackWarningTime;
            m_AttackEndTimer.StartTime = m_Config.AttackEndDelay;
            m_InvulnerabilityTimer.StartTime = m_Config.InvulnerabilityTime;

            m_State = eAttackState.WAITING_FOR_TRIGGER;
            m_HasCompletedIntro = false;

            m_DamageEffect.SetEnabled(false);
            m_DamageEffect.TargetActive = 0;

            // Sprite 0 is the one SetDamageStateVisuals picks at full health.
            if (m_Visual != null && m_DamageStateSpriteIds.Length > 0)
            {
                m_Visual.SwitchSprite(m_DamageStateSpriteIds[0]);
            }

            m_AttackingPositionX = null;
            m_IsStalling = false;

            m_Velocity = Vector2.zero;

            if (!m_PhysicsRegistered)
            {
                m_PhysicsUpdater.RegisterBehaviour(this);
                m_PhysicsRegistered = true;
            }
        }

        //Can be called from either a Coordinator - to just set the Y - or from other methods that also set X
        public override void SetTargetPosition(Vector2 targetPosition)
        {
            // Timers and steering only run once the coordinator has triggered the unit and while
            // it is alive.
            if (m_State == eAttackState.WAITING_FOR_TRIGGER || m_State == eAttackState.DEAD)
            {
                return;
            }

            // While ramming, the y speed is locked to the player's speed plus
            // AttackVelocityDeltaY, ignoring the target y.
            if (m_State == eAttackState.ATTACKING)
            {
                // We want to maintain the exact same velocity as the player car as we attack.
                m_Velocity.y = m_PlayerCar.VerticalSpeed + m_Config.AttackVelocityDeltaY;
            }
            else
            {
                SetVelocityY(targetPosition.y);

                // Timer updates can fire their done callbacks, so the state may change inside this
                // call.
                if (m_State == eAttackState.CHARGING_UP)
                {
                    if (!m_IsStalling)
                    {
                        m_ChargeTimer.Update();
                    }
                }
                else if (m_State == eAttackState.WARNING)
                {
                    if (!m_IsStalling)
                    {
                        m_WarningTimer.Update();
                    }
                }
                else if (m_State == eAttackState.ATTACK_END_DELAY)
                {
                    // Unlike the charge and warning timers, this one keeps running while stalled.
                    m_AttackEndTimer.Update();
                }
            }

            base.SetTargetPosition(targetPosition);
            // The impulse is applied here for living units; dead ones get it from OnPhysicsUpdate
            // because this method returns early for them.
            UpdateImpulse();
            m_HasAvoidedUnit = false;
        }

        /// <summary>
        /// Aiming only matters while the warning is shown.
        /// </summary>
        public void SetWarningTarget(Vector2 warningTarget)
        {
            if (m_State == eAttackState.WARNING)
            {
                m_Warning.AimToTarget(warningTarget);
            }
        }

        /// <summary>
        /// Probes growing look-ahead times and stops at the first that produced a correction, so
        /// the nearest predicted overlap decides the dodge.
        /// </summary>
        public void AvoidOtherUnits(List<EnemyRammer> unitsToAvoid)
        {
            if (unitsToAvoid.Count == 0 || m_State == eAttackState.WAITING_FOR_TRIGGER || m_State == eAttackState.DEAD)
            {
                return;
            }

            for (float lookAheadTime = AVOIDANCE_TIME_INCREMENT; lookAheadTime <= AVOIDANCE_MAX_LOOKAHEAD_TIME; lookAheadTime += AVOIDANCE_TIME_INCREMENT)
            {
                AvoidOtherUnits(unitsToAvoid, lookAheadTime);

                if (m_HasAvoidedUnit)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Sets the state first, then runs entry setup. A value of -1 for chargeTime or
        /// attackPlayerChance means use the timer's start time or the config chance.
        /// </summary>
        public void ChangeState(eAttackState nextState, float chargeTime = -1f, float attackPlayerChance = -1f)
        {
            m_State = nextState;

            if (m_State == eAttackState.CHARGING_UP)
            {
                // Charging up unit stops to look for the player.
                if (attackPlayerChance == -1f)
                {
                    attackPlayerChance = m_Config.AttackPlayerChance;
                }
                // A chance of exactly 1 skips the draw, so it consumes no value from m_Random.
                m_IsAttackingPlayer = attackPlayerChance == 1f || m_Random.value < attackPlayerChance;

                // Sparks are taken from the pool on the first charge only, attached at the bottom
                // edge, and their prefab rate is recorded.
                if (m_ChargingSparks == null)
                {
                    m_ChargingSparks = m_RoadObjectPool.GetParticleSystem(WARNING_SPARKS_PARTICLE_KEY).GetComponent<ParticleSystem>();
                    m_ChargingSparks.transform.parent = transform;
                    m_ChargingSparks.transform.localPosition = SparkPosition;
                    m_SparksMaxEmission = m_ChargingSparks.emission.rateOverTime.constant;
                }

                // Emission stays at zero until the first charge timer update sets it.
                SetSparksEmissions(0f);
                m_ChargingSparks.Play();

                // Without an explicit time, the charge uses the start time Initialize loaded from
                // the config.
                if (chargeTime == -1f)
                {
                    chargeTime = m_ChargeTimer.StartTime;
                }

                m_ChargeTimer.Start(chargeTime);
            }
            else if (m_State == eAttackState.WARNING)
            {
                if (m_Warning != null)
                {
                    // The warning animation is set to the config warning time.
                    m_Warning.AnimationDuration = m_Config.AttackWarningTime;
                    m_Warning.gameObject.SetActive(true);
                    m_Warning.Trigger();
                }
                m_WarningTimer.Start();
            }
            else if (m_State == eAttackState.ATTACKING)
            {
                // The warning is hidden and the sparks stopped but kept attached for the next
                // charge.
                if (m_Warning != null)
                {
                    m_Warning.gameObject.SetActive(false);
                }
                if (m_ChargingSparks != null)
                {
                    m_ChargingSparks.Stop();
                }

                GameObject explosion = m_RoadObjectPool.GetParticleSystem("Particles/Explosion");

                if (explosion != null)
                {
                    // Parented to the car's parent rather than the car, so the burst stays where
                    // the ram began.
                    explosion.transform.parent = transform.parent;
                    explosion.transform.position = transform.TransformPoint(AttackExplosionPosition);
                    SelfCleaningParticleSystem particleSystem = explosion.GetComponent<SelfCleaningParticleSystem>();
                    particleSystem.Play("Particles/Explosion");
                }
            }
            else if (m_State == eAttackState.RETURNING)
            {
                // The attack column is cleared so the coordinator can assign a new one.
                m_AttackingPositionX = null;
            }
        }

        // This will be treated as the "fail" state.
        public void OnAttackComplete(float attackDelayTime = -1f)
        {
            // A timer that is already running is left alone, so repeated calls don't extend the
            // delay. An explicit delay replaces StartTime until Initialize reloads it from the
            // config.
            if (!m_AttackEndTimer.IsStarted)
            {
                if (attackDelayTime >= 0f)
                {
                    m_AttackEndTimer.StartTime = attackDelayTime;
                }
                m_AttackEndTimer.Start();
            }
            ChangeState(eAttackState.ATTACK_END_DELAY);
        }

        // This is the earliest time the car can be safely removed from the pool.
        // This connects to the timer after the attack completes.
        public void OnAttackDelayComplete()
        {
            if (MasterCoordinator != null)
            {
                MasterCoordinator.OnUnitAttackComplete(this);
            }

            m_InvulnerabilityTimer.Start();
            ChangeState(eAttackState.RETURNING);
        }

        /// <summary>
        /// Retires the car like a death but without stopping its velocity or spawning explosions;
        /// the coordinator is told with the effect flag false.
        /// </summary>
        public void ForceRemove()
        {
            ReturnLoopingParticleSystems();

            m_DamageEffect.SetEnabled(false);
            m_DamageEffect.TargetActive = 0;

            ChangeState(eAttackState.DEAD);

            if (MasterCoordinator != null)
            {
                // Don't show the "death" particle effect here.
                MasterCoordinator.OnUnitDeath(this, false);
            }
        }

        /// <summary>
        /// Steering speed is proportional to the x distance and limited per frame, then clamped to
        /// MaxVelocityX. A target 3 units right with multiplier 2 wants 6; AccelerationX 50 at 0.02
        /// s allows a change of 1, so 0 becomes 1.
        /// </summary>
        protected override void SetVelocityX(float targetX)
        {
            float xDiff = targetX - transform.position.x;
            float targetXVelocity = xDiff * m_SteeringMultiplierX;
            float maxDeltaX = m_Config.AccelerationX * Time.deltaTime;
            m_Velocity.x = Mathf.Clamp(targetXVelocity, m_Velocity.x - maxDeltaX, m_Velocity.x + maxDeltaX);

            m_Velocity.x = Mathf.Clamp(m_Velocity.x, -m_Config.MaxVelocityX, m_Config.MaxVelocityX);
            m_RigidBody.velocity = m_Velocity;
        }

        protected void OnChargeTimerUpdate()
        {
            if (m_ChargingSparks != null)
            {
                // Ratio 0 gives 20% of the prefab rate and ratio 1 gives the full rate.
                float ratio = Mathf.Lerp(MIN_SPARKS_RATIO, 1f, m_ChargeTimer.Ratio);
                SetSparksEmissions(m_SparksMaxEmission * ratio);
            }
        }

        protected void OnChargeTimerDone()
        {
            if (m_WarningSFX != null)
            {
                // The clip is panned by the car's x position.
                AudioManager.Instance.PlayPaningSFX(m_WarningSFX, transform.position.x, 0.1f);
            }

            ChangeState(eAttackState.WARNING);
        }

        protected void OnWarningTimerUpdate()
        {
        }

        protected void OnWarningTimerDone()
        {
            // Played as the car switches to ATTACKING.
            if (m_ChargeSFX != null)
            {
                AudioManager.Instance.PlayPaningSFX(m_ChargeSFX, transform.position.x, 0.1f);
            }

            ChangeState(eAttackState.ATTACKING);
        }

        /// <summary>
        /// rateOverTime returns a copy of the curve, so the changed curve must be assigned back;
        /// needs m_ChargingSparks to be set.
        /// </summary>
        protected void SetSparksEmissions(float rate)
        {
            ParticleSystem.EmissionModule module = m_ChargingSparks.emission;
            ParticleSystem.MinMaxCurve minMax = module.rateOverTime;
            minMax.constant = rate;
            module.rateOverTime = minMax;
        }

        protected void OnHit()
        {
            SetDamageStateVisuals();

            m_DamageEffect.SetEnabled(true);
            // Bolts accumulate with each hit until death, removal or Initialize clear them.
            m_DamageEffect.TargetActive += m_DamageBoltsPerHit;

            if (MasterCoordinator != null)
            {
                MasterCoordinator.OnUnitHit(this);
            }
        }

        protected void SetDamageStateVisuals()
        {
            // The sprite index counts down from the end as health rises. With 4 sprites and ratio
            // 0.6, floor(0.6 * 3) = 1, giving sprite 2; ratio 1 gives sprite 0 and ratios below
            // one third give sprite 3.
            if (m_Visual != null && m_DamageStateSpriteIds.Length > 0)
            {
                int damageStateIndex = Mathf.FloorToInt(m_HealthComponent.Ratio * (m_DamageStateSpriteIds.Length - 1));
                m_Visual.SwitchSprite(m_DamageStateSpriteIds[m_DamageStateSpriteIds.Length - 1 - damageStateIndex]);
            }
        }

        /// <summary>
        /// Stops the car, shakes the camera, shows the damage sprite, spawns staggered explosions,
        /// gives back the sparks, clears the electricity, marks the car DEAD and tells the
        /// coordinator with the effect flag true.
        /// </summary>
        protected void OnDeath()
        {
            m_Velocity = Vector2.zero;
            m_RigidBody.velocity = m_Velocity;

            // The shake lasts the cliff jump duration, 0.25 s.
            InGameServiceLocator.Instance.GetService<CamerasController>().Shake(1.5f, RAMMER_CLIFF_JUMP_DURATION);
            
            SetDamageStateVisuals();

            for (int i = 0; i < m_DeathExplosionAnchors.Count; ++i)
            {
                GameObject explosion = m_RoadObjectPool.GetParticleSystem("Particles/Explosion");

                if (explosion != null)
                {
                    // Parenting to the anchor is what OnPhysicsUpdate checks through childCount
                    // before pooling the car.
                    explosion.transform.parent = m_DeathExplosionAnchors[i];
                    explosion.transform.localPosition = Vector3.zero;
                    explosion.SetActive(true);

                    ParticleSystem particleSystem = explosion.GetComponent<ParticleSystem>();

                    ParticleSystem.MainModule mainModule = particleSystem.main;
                    ParticleSystem.MinMaxCurve curve = mainModule.startDelay;
                    // Anchor 0 fires at once, anchor 1 after 0.125 s, and so on.
                    curve.constant = i * DEATH_PARTICLE_DELAY;
                    mainModule.startDelay = curve;

                    SelfCleaningParticleSystem selfCleaningParticleSystem = explosion.GetComponent<SelfCleaningParticleSystem>();
                    selfCleaningParticleSystem.Play("Particles/Explosion");
                }
            }

            ReturnLoopingParticleSystems();

            m_DamageEffect.SetEnabled(false);
            m_DamageEffect.TargetActive = 0;

            ChangeState(eAttackState.DEAD);

            if (MasterCoordinator != null)
            {
                MasterCoordinator.OnUnitDeath(this, true);
            }
        }

        protected void UpdateImpulse()
        {
            // A dead car loses its own velocity so only the impulse force moves it.
            if (m_State == eAttackState.DEAD)
            {
                m_RigidBody.velocity = Vector2.zero;
            }

            m_RigidBody.AddForce(m_Impulse, ForceMode2D.Force);
            m_Impulse *= Mathf.Pow(0.02f, Time.deltaTime);
        }

        /// <summary>
        /// Shifts both bounding boxes by velocity times lookAheadTime. On the first overlap it
        /// adds, on each axis, the smaller of the two separating distances divided by that time.
        /// Top -0.3 and bottom 2.0 at 0.1 s pick -0.3, so the y velocity drops by 3.
        /// </summary>
        protected void AvoidOtherUnits(List<EnemyRammer> unitsToAvoid, float lookAheadTime)
        {
            Vector2 lookAheadVelocity = m_Velocity * lookAheadTime;
            Vector2 lookAheadMin = (Vector2)m_Collider.bounds.min + lookAheadVelocity;
            Vector2 lookAheadMax = (Vector2)m_Collider.bounds.max + lookAheadVelocity;

            for (int i = 0; i < unitsToAvoid.Count; ++i)
            {
                if (unitsToAvoid[i] == this)
                {
                    continue;
                }

                Vector2 otherLookAheadVelocity = unitsToAvoid[i].Velocity * lookAheadTime;
                Vector2 otherLookAheadMin = (Vector2)unitsToAvoid[i].Collider().bounds.min + otherLookAheadVelocity;
                Vector2 otherLookAheadMax = (Vector2)unitsToAvoid[i].Collider().bounds.max + otherLookAheadVelocity;

                if (PhysicsHelpers.Overlaps(lookAheadMin, lookAheadMax, otherLookAheadMin, otherLookAheadMax))
                {
                    float topOverlap = otherLookAheadMin.y - lookAheadMax.y;
                    float botOverlap = otherLookAheadMax.y - lookAheadMin.y;

                    if (Mathf.Abs(topOverlap) < Mathf.Abs(botOverlap))
                    {
                        m_Velocity.y += topOverlap / lookAheadTime;
                    }
                    else
                    {
                        m_Velocity.y += botOverlap / lookAheadTime;
                    }

                    // The dodge may slow the car but not send it backwards.
                    m_Velocity.y = Mathf.Max(0f, m_Velocity.y);

                    float leftOverlap = otherLookAheadMin.x - lookAheadMax.x;
                    float rightOverlap = otherLookAheadMax.x - lookAheadMin.x;

                    if (Mathf.Abs(rightOverlap) < Mathf.Abs(leftOverlap))
                    {
                        m_Velocity.x += rightOverlap / lookAheadTime;
                    }
                    else
                    {
                        m_Velocity.x += leftOverlap / lookAheadTime;
                    }

                    m_RigidBody.velocity = m_Velocity;
                    m_HasAvoidedUnit = true;
                    return;
                }
            }
        }

        /// <summary>
        /// Emission is set back to the recorded prefab rate before release, and the reference is
        /// cleared so the next charge takes a fresh system from the pool.
        /// </summary>
        protected void ReturnLoopingParticleSystems()
        {
            if (m_ChargingSparks != null)
            {
                m_ChargingSparks.Stop();
                SetSparksEmissions(m_SparksMaxEmission);

                if (m_RoadObjectPool != null)
                {
                    m_RoadObjectPool.ReleaseParticleSystem(WARNING_SPARKS_PARTICLE_KEY, m_ChargingSparks.gameObject);
                }

                m_ChargingSparks = null;
            }
        }

        public override void DoCollisionEnter(ICollisionHandler other, Collision2D collisionInfo)
        {
            base.DoCollisionEnter(other, collisionInfo);

            if (other.ColliderType() == CollisionMediator.eColliderType.PLAYER_CAR && other is PlayerMovementController)
            {
                // Damage counts only for the player's movement controller and only in the ram,
                // post-attack and returning states, outside invulnerability and while health is
                // above 0.
                if (m_State == eAttackState.ATTACKING || m_State == eAttackState.ATTACK_END_DELAY || m_State == eAttackState.RETURNING)
                {
                    if (!m_InvulnerabilityTimer.IsStarted && m_HealthComponent.CurrentHealth > 0f)
                    {
                        PlayerMovementController playerMovController = (PlayerMovementController)other;

                        // Mathf.Sign returns 1 for 0, so a player with no sideways speed pushes
                        // right. Relative speed 50 gives 0.5 of the full 2000 times the player's
                        // mass; 100 or more gives the full amount.
                        float xImpulseSign = Mathf.Sign(playerMovController.HorizontalSpeed);
                        float relativeXVelocity = playerMovController.HorizontalSpeed - m_Velocity.x;
                        float impulseTorion = Mathf.Clamp01(Mathf.Abs(relativeXVelocity) / 100f);
                        m_Impulse.x = xImpulseSign * impulseTorion * 2000f * other.Collider().attachedRigidbody.mass;

                        // Each counted hit reports one step of the MissionRamDown mission.
                        Dictionary<string, object> missionEventData = new Dictionary<string, object>();
                        missionEventData.Add("MISSION_KEY", "MissionRamDown");
                        missionEventData.Add("ADDED_VALUE_KEY", 1);
                        GameEventDispatcher.DispatchEvent(new MissionEvent(missionEventData));

                        m_HealthComponent.Hit(1f);
                        AudioManager.Instance.PlaySFX(m_OnHitSFX);

                        // A surviving car flashes damage and goes straight to RETURNING, skipping
                        // the attack-end delay.
                        if (m_HealthComponent.CurrentHealth <= 0f)
                        {
                            OnDeath();
                        }
                        else
                        {
                            OnHit();
                            OnAttackDelayComplete();
                        }
                    }
                }
            }
        }

        public override void DoCollisionEnterNoDamage(ICollisionHandler other, Collision2D collisionInfo)
        {
            base.DoCollisionEnterNoDamage(other, collisionInfo);

            // Any player car contact here sends the car to RETURNING, whatever its state.
            if (other.ColliderType() == CollisionMediator.eColliderType.PLAYER_CAR)
            {
                AudioManager.Instance.PlaySFX(m_OnHitSFX);
                OnAttackDelayComplete();
            }
        }

        public override void DoTriggerEnter(ICollisionHandler other)
        {
            base.DoTriggerEnter(other);

            if (other.ColliderType() == CollisionMediator.eColliderType.TRIGGER)
            {
                GameEntityRammerTrigger trigger = other.GameObject().GetComponent<GameEntityRammerTrigger>();

                if (trigger != null)
                {
                    // Scales up to 1.05 over the jump, then to zero with InQuart easing, and
                    // finally calls DestroyRammerFromCliff. At twice the starting speed the jump
                    // lasts 0.125 s and the fall 0.325 s.
                    if(trigger.TriggersRammerFallingDownCliff == true)
                    {
                        m_Shadow.gameObject.SetActive(false);
                        float velocity = m_PlayerCar.VerticalSpeed / PlayerCarsDataManager.Instance.Config.StartingCarSpeed;

                        transform.DOScale(new Vector3(RAMMER_CLIFF_JUMP_SCALE, RAMMER_CLIFF_JUMP_SCALE, 1.0f), RAMMER_CLIFF_JUMP_DURATION / velocity);
                        transform.DOScale(new Vector3(0.0f, 0.0f, 1.0f), RAMMER_CLIFF_FALLING_DURATION / velocity).SetDelay(RAMMER_CLIFF_JUMP_DURATION / velocity).SetEase(Ease.InQuart).onComplete += DestroyRammerFromCliff;

                        // Round gives -1, 0 or 1, so the tumble is 5 to 15 degrees either way or
                        // none at all.
                        float randomRotation = Mathf.Round(m_Random.Range(-1f, 1f)) * m_Random.Range(RAMMER_CLIFF_MIN_ROTATION, RAMMER_CLIFF_MAX_ROTATION);

                        transform.DORotate(new Vector3(0f, 0f, randomRotation), RAMMER_CLIFF_FALLING_DURATION / velocity, RotateMode.Fast).SetDelay(RAMMER_CLIFF_JUMP_DURATION / velocity);
                    }
                    // Any rammer trigger, cliff or not, sets stalling from its Pause flag.
                    m_IsStalling = trigger.Pause;
                }
            }
        }

        private void DestroyRammerFromCliff()
        {
            // Scale is restored so the pooled car spawns at normal size; the visual stays hidden
            // until Initialize turns it back on.
            transform.localScale = Vector3.one;
            m_Visual.gameObject.SetActive(false);
            OnDeath();
        }
    }
}
