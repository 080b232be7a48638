/*
 * Runs a boss vehicle that trails the player car, fires through a MortarShotController and loses
 * health by driving into obstacles. Initialize attaches the pooled boss visuals and links the shot
 * controller, animator, tire tracks and health bar to them, subscribes to the player's death and
 * revive events, and starts in INTRO. Update then runs the handler for the current m_State each
 * frame. Trigger moves the boss to ATTACK. Player death and revival switch between PLAYER_DEAD and
 * ATTACK. Running out of health moves it to DEAD, where a death sequence releases the health bar,
 * fires OnDeath and unsubscribes from the player. PHASE_DEFEATED is reached through SetState and
 * ends by deactivating the object.
 */
using System.Collections.Generic;
using UnityEngine;
using TelraTia.SeededRandom;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.GameScene.Health;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.BossProgression;
using System;
using RoboRyanTron.SearchableEnum;
using TelraTia.BBDrift.FTUX;
using TelraTia.BBDrift.GameScene.Cameras;
using TelraTia.BBDrift.GameModes;

namespace TelraTia.BBDrift.Enemy
{
    public class EnemyMortar : EnemyChaser
    {
        #region Constants

        /// <summary>
        /// Selects which per-frame handler Update runs.
        /// </summary>
        public enum eMortarState
        {
            INTRO,
            PLAYER_DEAD,
            ATTACK,
            DEAD,
            PHASE_DEFEATED,
        }

        /// <summary>
        /// World distance over which the boss slows from its captured speed to a stop after the
        /// player dies.
        /// </summary>
        private const float PLAYER_DEATH_DECELERATION_DISTANCE = 7f;

        // Visuals
        private const string ONSLAUGHT_ENTITY_KEY = "Prefabs/GameEntities/Enemies/Bosses/Onslaught";
        private const string QUAKE_ENTITY_KEY = "Prefabs/GameEntities/Enemies/Bosses/Quake";
        private const string BRAWL_ENTITY_KEY = "Prefabs/GameEntities/Enemies/Bosses/Brawl";
        private const string SKULLGRIN_ENTITY_KEY = "Prefabs/GameEntities/Enemies/Bosses/Skullgrin";
        private const string SWINDLE_ENTITY_KEY = "Prefabs/GameEntities/Enemies/Bosses/Swindle";
        private const string BLUDGEON_ENTITY_KEY = "Prefabs/GameEntities/Enemies/Bosses/Bludgeon";
        private const string OVERLORD_ENTITY_KEY = "Prefabs/GameEntities/Enemies/Bosses/BossOverlord";
        private const string BLITZWING_ENTITY_KEY = "Prefabs/GameEntities/Enemies/Bosses/Blitzwing";
        private const string MEGATRON_ENTITY_KEY = "Prefabs/GameEntities/Enemies/Bosses/Boss_Tank_Megatron";

        /// <summary>
        /// Maps the active boss visual to a pooled prefab key. Initialize falls back to the
        /// SKULLGRIN key for any subtype that is not listed here.
        /// </summary>
        private static readonly Dictionary<BossDataManager.eBossSubType, string> TYPE_TO_ENTITY = new Dictionary<BossDataManager.eBossSubType, string>()
        {
            { BossDataManager.eBossSubType.ONSLAUGHT, ONSLAUGHT_ENTITY_KEY},
            { BossDataManager.eBossSubType.QUAKE, QUAKE_ENTITY_KEY},
            { BossDataManager.eBossSubType.BRAWL, BRAWL_ENTITY_KEY},
            { BossDataManager.eBossSubType.SKULLGRIN, SKULLGRIN_ENTITY_KEY},
            { BossDataManager.eBossSubType.SWINDLE, SWINDLE_ENTITY_KEY},
            { BossDataManager.eBossSubType.BLUDGEON, BLUDGEON_ENTITY_KEY},
            { BossDataManager.eBossSubType.OVERLORD, OVERLORD_ENTITY_KEY},
            { BossDataManager.eBossSubType.BLITZWING, BLITZWING_ENTITY_KEY},
            { BossDataManager.eBossSubType.MEGATRON_TANK, MEGATRON_ENTITY_KEY},
        };

        private const string HEALTH_BAR_KEY = "Prefabs/HealthBars/DestructableHealthBar";

        /// <summary>
        /// Subtracted from the Y velocity per second while in PHASE_DEFEATED.
        /// </summary>
        private const float PHASE_DEFEATED_SPEED_SLOW_RATE = 5f;
        /// <summary>
        /// How far past the camera edge value the boss must travel before it is deactivated.
        /// </summary>
        private const float MORTAR_OFFSCREEN_BUFFER = 20f;

        #endregion
        #region Member Variables

        [Header("Mortar")]
        [SerializeField]
        private MortarAnimator          m_MortarAnimator            = null;

        [SerializeField]
        private MortarShotController    m_ShotController            = null;

        [SerializeField]
        protected float                 m_FollowDistance            = 0f;

        [SerializeField]
        protected float                 m_MissileFireDistanceOffset = 0f;

        [SerializeField]
        protected float                 m_LaserShotSlowdownRatio    = 0.5f;

        [SerializeField]
        protected float                 m_EnrageHealthRatio         = 0.25f;

        [SerializeField]
        protected int                   m_EnrageDifficultyIncrement = 2;

        [Header("Health")]
        [SerializeField]
        protected Transform             m_HealthBarAnchor           = null;
        /// <summary>
        /// Health lost between animator damage states, computed in Initialize and used as a modulus
        /// in OnHit.
        /// </summary>
        protected int                   m_HitsPerDamageState        = 1;
        protected DestructableHealthBar m_HealthBar;

        [Header("VFX")]
        [SerializeField]
        private TireTracks m_TireTracks = null;

        [Header("SFX")]
        [SerializeField]                                    
        private AudioClip m_OnDamageTakenSFX = null;

        protected eMortarState              m_State                     = eMortarState.INTRO;
        protected Vector2                   m_TargetPosition            = Vector2.zero;
        protected Vector2                   m_DecelerationStartPosition = Vector2.zero;
        protected Vector2                   m_LastIntroPosition         = Vector2.zero;

        protected bool                      m_Triggered                 = false;
        protected bool                      m_Enraged                   = false;

        protected CamerasController         m_CameraController          = null;
        protected MortarOnboardingController m_OnboardingController     = null;

        /// <summary>
        /// Speed captured when the player dies and scaled down by PlayerDeadUpdate.
        /// </summary>
        protected float                     m_DecelerationStartVelocity;

        /// <summary>
        /// Degrees between the current velocity and the boss's up axis, from 0 to 180, passed to
        /// the tire tracks.
        /// </summary>
        public float Angle                          { get { return Vector2.Angle(m_RigidBody.velocity, transform.up); } }

        public MortarOnboardingController MortarOnboardingController { get { return m_OnboardingController; } set { m_OnboardingController = value; } }
        public float FollowDistance                 { get { return m_FollowDistance;} }

        public Action OnIntroSequenceComplete       { get; set; }
        public Action OnDeath                       { get; set; }

        #endregion
        #region Unity Methods

        private void Update()
        {
            switch (m_State)
            {
                case eMortarState.INTRO:         IntroUpdate();       break;
                case eMortarState.PLAYER_DEAD:   PlayerDeadUpdate();  break;
                case eMortarState.ATTACK:        AttackUpdate();      break;
                case eMortarState.DEAD:          DeadUpdate();        break;
                case eMortarState.PHASE_DEFEATED:PhaseDefeatedUpdate(); break;
            }
        }

        #endregion
        #region Public Methods

        // Initialize gameobject
        public override void Initialize(int health, PlayerCar playerCar, EnemyConfig enemyConfig, TelraTia.SeededRandom.Random random)
        {
            // With no active boss, the visual setup is skipped and the serialized animator, tire
            // tracks, anchor and shot origin stay as they are.
            BossData boss = Singleton<BossDataManager>.Instance.GetActiveBoss(false, false);

            if (boss != null)
            {
                string bossName = boss.BossName;
                BossDataManager.eBossSubType bossVisual = InGameServiceLocator.Instance.GetService<GameModeController>().CurrentBossVisual;

                GameObject bossGameObject = null;

                if (TYPE_TO_ENTITY.ContainsKey(bossVisual))
                {
                    bossGameObject = m_RoadObjectPool.GetGameObject(TYPE_TO_ENTITY[bossVisual]);
                }
                else
                {
                    bossGameObject = m_RoadObjectPool.GetGameObject(SKULLGRIN_ENTITY_KEY);
                }

                // Visual children, firing points and the health bar anchor all come from the
                // pooled prefab, so everything below reads them from this component.
                MortarVisualParent visuals = bossGameObject.GetComponent<MortarVisualParent>();
                visuals.transform.parent = transform;
                visuals.transform.localPosition = Vector3.zero;
                visuals.transform.localEulerAngles = Vector3.zero;

                //Shot Origin
                m_ShotController.ShotOrigin = visuals.ShotOrigin;

                // TireTracks Hookup
                m_TireTracks            = visuals.TireTracks;

                //Health
                m_HealthBarAnchor       = visuals.HealthBarAnchor;
                m_MortarAnimator        = visuals.Animator;
                
                m_ShotController.SetFiringLocations(visuals.LaserFiringLocation,visuals.LeftMissileFiringLocation,visuals.RightMissileFiringLocation);
            }

            base.Initialize(health, playerCar, enemyConfig, random);

            m_State             = eMortarState.INTRO;
            m_Enraged           = false;

            // Integer division, for example health 30 with 3 animator states gives 10 hits per
            // state. This is computed before m_MortarAnimator is initialized.
            m_HitsPerDamageState = health/m_MortarAnimator.NumberOfStates;

            // Set FX
            m_DamageFlash.InitFlash(true);

            if (m_MortarAnimator != null)
            {
                m_MortarAnimator.Initialize();
            }

            // Removing each handler before adding it keeps a single subscription when a pooled
            // boss is initialized again with the same car.
            playerCar.m_OnPlayerDied    -= OnPlayerDied;
            playerCar.m_OnPlayerDied    += OnPlayerDied;

            playerCar.m_OnPlayerRevived -= OnPlayerRevived;
            playerCar.m_OnPlayerRevived += OnPlayerRevived;

            InitHealth();

            // Starting point for the intro tire-track deltas.
            m_LastIntroPosition = transform.position;

            m_CameraController = InGameServiceLocator.Instance.GetService<CamerasController>();

            // m_OnboardingController is dereferenced here, so it must be assigned through
            // MortarOnboardingController before Initialize.
            m_OnboardingController.NumMortarAttemps++;
        }

        public override void SetTargetPosition(Vector2 targetPosition)
        {
            // The Y velocity is set from the target before the base class applies the target. The
            // laser slowdown below then scales only the X component, for example 8 becomes 4 with
            // the 0.5 default.
            SetVelocityY(targetPosition.y);

            base.SetTargetPosition(targetPosition);

            if (m_ShotController.CurrentShotType == MortarShotController.eShotType.LASER)
            {
                m_Velocity.x *= m_LaserShotSlowdownRatio;
                m_RigidBody.velocity = m_Velocity;
            }

            // Uses the final rigidbody velocity, so the marks reflect the laser slowdown.
            m_TireTracks.ShowTireMarks(m_RigidBody.velocity, Angle, true);
        }

        public void SetState(eMortarState state)
        {
            m_State = state;
        }

        protected void InitHealth()
        {
            // Pulled from the shared pool and returned in OnDeathSequenceDone. PoolKey is set so
            // the bar carries its own release key.
            m_HealthBar = m_RoadObjectPool.GetHealthBar(HEALTH_BAR_KEY) as DestructableHealthBar;

            if (m_HealthBar != null)
            {
                // Without a visual anchor the bar is parented to the boss itself. In both cases
                // the local transform is reset so it sits exactly on its parent.
                if (m_HealthBarAnchor != null)
                {
                    m_HealthBar.transform.parent = m_HealthBarAnchor;
                }
                else
                {
                    m_HealthBar.transform.parent = transform;
                }

                m_HealthBar.transform.localPosition = Vector3.zero;
                m_HealthBar.transform.localScale    = Vector3.one;
                m_HealthBar.transform.localRotation = Quaternion.identity;

                m_HealthBar.Initialize(m_HealthComponent);
                m_HealthBar.PoolKey = HEALTH_BAR_KEY;
            }
        }

        #endregion
        #region Protected Methods
        /// <summary>
        /// This is the route from INTRO to ATTACK.
        /// </summary>
        public void Trigger()
        {
            m_Triggered = true;
            OnIntroComplete();
        }

        protected void IntroUpdate()
        {
            // This allows the mortar to lag behind until the player is ahead of the mortar
            if(m_PlayerCar != null)
            {
                // Marks are drawn only while the player is ahead. While the player is behind, the
                // last position is not updated, so the next delta spans all movement since the
                // last drawn frame.
                if (m_PlayerCar.transform.position.y > transform.position.y)
                {
                    Vector2 deltaMovement = (Vector2)transform.position - m_LastIntroPosition;
                    float angle = Vector2.Angle(deltaMovement, transform.up);
                    m_TireTracks.ShowTireMarks(deltaMovement, angle,true);
                    m_LastIntroPosition = transform.position;
                }
            }
        }

        protected void OnIntroComplete()
        {
            m_State = eMortarState.ATTACK;

            if (m_ShotController != null)
            {
                // Give the shot controller the player reference
                m_ShotController.Initialize(m_PlayerCar, m_Random, m_MortarAnimator.Shoot, m_OnboardingController);
            }

            if (OnIntroSequenceComplete != null)
            {
                // The callback is cleared before it is invoked, so it fires once and a handler can
                // assign a new callback without it being wiped.
                var introSequenceComplete = OnIntroSequenceComplete;
                OnIntroSequenceComplete = null;
                introSequenceComplete();
            }
        }

        protected void AttackUpdate()
        {
            UpdateTargetPosition();

            if (m_ShotController != null)
            {
                m_ShotController.UpdateShots();
            }
        }

        protected void PlayerDeadUpdate()
        {
            // Fraction of the captured speed to keep, falling linearly with distance from where
            // the player died. At 0 units it keeps full speed, at 3.5 units it keeps half, and at
            // 7 or more units it stops.
            float percentToStop = Mathf.Clamp01(((PLAYER_DEATH_DECELERATION_DISTANCE - Vector2.Distance(m_RigidBody.position, m_DecelerationStartPosition)) / PLAYER_DEATH_DECELERATION_DISTANCE));
            
            // Direction comes from the current velocity. Once the velocity reaches zero,
            // normalized returns zero and the boss stays stopped.
            Vector2 moveDirection = m_RigidBody.velocity.normalized;
            m_RigidBody.velocity = moveDirection * (m_DecelerationStartVelocity * percentToStop);
        }

        protected void UpdateTargetPosition()
        {
            float followDistance = m_FollowDistance;
            
            // Non-mortar shot types hold further back. For example, a follow distance of 10 with
            // an offset of 5 puts the target 15 units behind the player.
            if(!MortarShotController.IsMortarType(m_ShotController.CurrentShotType))
            {
                followDistance += m_MissileFireDistanceOffset;
            }

            m_TargetPosition.x = m_PlayerCar.transform.position.x;
            m_TargetPosition.y = m_PlayerCar.transform.position.y - followDistance;

            SetTargetPosition(m_TargetPosition);
        }

        protected void PhaseDefeatedUpdate()
        {
            // Reduces Y velocity by 5 per second, for example 10 reaches 0 after two seconds. It
            // then keeps going negative, so the boss drifts back until it passes the edge check.
            SetVelocityY(m_RigidBody.velocity.y - PHASE_DEFEATED_SPEED_SLOW_RATE * Time.deltaTime);

            if(transform.position.y < m_CameraController.GetScreenEdges().w - MORTAR_OFFSCREEN_BUFFER)
            {
                gameObject.SetActive(false);
            }
        }

        protected void DeadUpdate()
        {
            // Keeps trailing the player while the death sequence plays.
            UpdateTargetPosition();
        }

        protected void OnHit()
        {
            if (m_MortarAnimator != null)
            {
                // With 10 hits per state, health 20 and 10 advance the damage state while other
                // values play the plain hit reaction. Reaching 0 goes to Die instead, so it never
                // gets here.
                if (m_HealthComponent.CurrentHealth % m_HitsPerDamageState == 0)
                {
                    m_MortarAnimator.NextDamageState();
                    m_MortarAnimator.TakeDamageTransition();
                }
                else
                {
                    m_MortarAnimator.TakeDamage();
                }
            }

            // Runs once per Initialize, the first time Ratio drops to the threshold or below.
            if(!m_Enraged && m_HealthComponent.Ratio <= m_EnrageHealthRatio)
            {
                m_Enraged = true;
                m_ShotController.IncreaseDifficulty(m_EnrageDifficultyIncrement);
            }

            AudioManager.Instance.PlaySFX(m_OnDamageTakenSFX);            
        }

        protected void Die()
        {
            m_State = eMortarState.DEAD;
            
            if(m_MortarAnimator != null)
            {
                m_MortarAnimator.TakeDamage();
            }
            
            if(m_ShotController != null)
            {
                m_ShotController.StopAllShots();
            }

            //clear all in-flight attacks
            InGameServiceLocator.Instance.GetService<ProjectileController>().RemoveAllEnnemyProjectiles();

            m_PlayerCar.OnBossDefeated();
            // Keeps the player from being hurt while the death sequence plays.
            m_PlayerCar.Health.Invulnerable = true;

            StartDeathSequence();

            if (m_OnboardingController != null)
            {
                m_OnboardingController.HasDefeatedMortar = true;
            }

            // The MORTAR onboarding state is completed only if that step is not already recorded
            // as done.
            if (!SingletonComponent<FTUXManager>.Instance.MortarFTUXDone)
            {
                SingletonComponent<FTUXManager>.Instance.CompleteOnboardingState(eFTUXOnboardingStateId.MORTAR);
            }
        }

        protected void OnPlayerDied()
        {
            // Captures speed and position so PlayerDeadUpdate can slow down over distance from
            // this point.
            m_DecelerationStartVelocity = m_RigidBody.velocity.magnitude;
            m_DecelerationStartPosition = m_RigidBody.position;
            m_State = eMortarState.PLAYER_DEAD;
        }  

        /// <summary>
        /// Goes straight back to ATTACK from any state, including DEAD or INTRO, if the player
        /// revives then.
        /// </summary>
        protected void OnPlayerRevived()
        {
            m_State = eMortarState.ATTACK;
        }

        protected void StartDeathSequence()
        {
            GameObject visualParent = Instantiate(SingletonComponent<LoadingManager>.Instance.GetAsset("Prefabs/GameEntities/Enemies/DeathSequence") as GameObject);

            visualParent.transform.parent = transform;
            // Placed one unit along negative Z from the boss's origin.
            visualParent.transform.localPosition = Vector3.back * 1f;

            DeathSequencer deathSequencer = visualParent.GetComponent<DeathSequencer>();

            deathSequencer.Play();

            // The handler is attached after Play is called.
            deathSequencer.m_OnSequenceDone += OnDeathSequenceDone;
        }

        protected void OnDeathSequenceDone()
        {
            // Releases the health bar to the pool and clears the field so a second call does not
            // release it twice.
            if(m_HealthBar != null)
            {
                m_RoadObjectPool.ReleaseHealthBar(HEALTH_BAR_KEY, m_HealthBar);
                m_HealthBar = null;
            }

            if (OnDeath != null)
            {
                // Cleared before invoking so the death callback runs at most once.
                var onDeath = OnDeath;
                OnDeath = null;
                onDeath();
            }

            if (m_PlayerCar != null)
            {
                m_PlayerCar.m_OnPlayerDied -= OnPlayerDied;
                m_PlayerCar.m_OnPlayerRevived -= OnPlayerRevived;
            }
        }

        public override void DoTriggerEnter(ICollisionHandler other)
        {
            base.DoTriggerEnter(other);
            // Each qualifying obstacle costs exactly one health. Hits are ignored outside ATTACK,
            // while the invulnerability timer runs, and once health is already 0.
            if (other.ColliderType() == CollisionMediator.eColliderType.OBSTACLE && m_State == eMortarState.ATTACK && !m_InvulnerabilityTimer.IsStarted && m_HealthComponent.CurrentHealth > 0)
            {
                m_HealthComponent.Hit(1);

                if (m_HealthComponent.CurrentHealth <= 0f)
                {
                    Die();
                }
                else
                {
                    OnHit();
                }
            }
        }
        #endregion
    }
}
