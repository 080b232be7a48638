/*
 * Drives the player's vehicle during a run: it loads the saved character and builds health,
 * weapons and boosts from that character's stats. It also reacts to damage, healing, death,
 * revival and changes between car and robot mode. OnAwake reads the saved character and calls
 * Initialize, which OnPlayerRevived calls again so the components are rebuilt for the current car.
 * Each OnUpdate ticks the boosts, the invulnerability timer with its flashing glitch and the main
 * and special firing components, and OnLateUpdate checks whether the car has dropped below the
 * screen. Damage reaches the class through the health component's OnHit event and becomes camera
 * shake, glitch effects, invulnerability and a one-time low-HP sound that healing re-arms.
 */
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Configs;
using DG.Tweening;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    /// <summary>
    /// Controls movement, boost and animation states of player the player's car
    /// </summary>
    public class PlayerCar : MonoBehaviour, ExecutionOrder.IOrderableExecution
    {
        /// <summary>
        /// Fraction of max health at or below which the low-HP sound plays; with 100 max health it
        /// plays at 20 or less.
        /// </summary>
        public const float LOW_HP_THRESHOLD = 0.2f;
        /// <summary>
        /// World units subtracted from the screen-bottom line while the camera shakes, so the
        /// shake's offset alone does not count as leaving the screen.
        /// </summary>
        const float CAMERA_SHAKE_INSTAKILL_BUFFER = 2.5f;
        const float DAMAGE_SHAKE_DURATION = 0.5f;
        const float DAMAGE_GLITCH_DURATION = 0.5f;
        /// <summary>
        /// Compared with CarContext.CurrentState.StateId on revival to learn which death pose the
        /// car is in.
        /// </summary>
        private readonly string ROBOT_DEATH_IDLE_STATE_ID = CarContext.eCarStates.ROBOT_DEATH_IDLE.ToString();
        private readonly string CAR_DEATH_IDLE_STATE_ID = CarContext.eCarStates.CAR_DEATH_IDLE.ToString();

        /// <summary>
        /// Invoked at the end of OnPlayerDeath, and m_OnPlayerRevived at the end of
        /// OnPlayerRevived.
        /// </summary>
        public System.Action m_OnPlayerDied;
        public System.Action m_OnPlayerRevived;

        [SerializeField] private Health.HealthComponent m_PlayerHealth;
        [SerializeField] private Health.PlayerHealthBar m_HealthBar;
        [SerializeField] private CarContext m_CarContext;
        [SerializeField] private PickupCollector m_PickupCollector;
        [SerializeField] private BoostController m_BoostController;
        [SerializeField] private PlayerMovementController m_MovementController;
        [SerializeField] private Cameras.CamerasController m_CamerasController;
        [SerializeField] private TelraTia.BBDrift.Score.ScoreController m_ScoreController;
        [SerializeField] private FiringComponent m_FiringComponent;
        [SerializeField] private FiringComponent m_SpecialFiringComponent;
        [SerializeField] private FiringComponent m_LeftLaserFiringComponent;
        [SerializeField] private FiringComponent m_RightLaserFiringComponent;
        [SerializeField] private Transform m_LeftCanon;
        [SerializeField] private Transform m_RightCanon;
        [SerializeField] private GameModes.Bosses.InGameInfoPanel m_InGameInfoPanel;

        [Header("Hit animations")]
        [SerializeField] private GlitchController m_GlitchEffectController;
        const float DAMAGE_SHAKE_RATIO = .05f;
        const float MAX_SHAKE = 5f;
        /// <summary>
        /// Damage at or above GLITCH_MAX_DAMAGE gives full glitch intensity; below it the intensity
        /// is interpolated upward from MIN_GLITCH_INTENSITY.
        /// </summary>
        const float GLITCH_MAX_DAMAGE = 10f;
        const float MIN_GLITCH_INTENSITY = .75f;
        /// <summary>
        /// Evaluated at the invulnerability timer's ratio and added to the flash frequency in
        /// OnUpdate.
        /// </summary>
        [SerializeField] AnimationCurve m_PlayerGlitchSpeedCurve;

        [Header("SFX")]
        [SerializeField] private AudioClip[] m_RollOutSFXs;
        [SerializeField] AudioClip m_LowHPSFX;
        /// <summary>
        /// Used in place of the interpolated intensity when a hit is too small to grant
        /// invulnerability.
        /// </summary>
        const float SMALL_DAMAGE_GLITCH_INTENSITY = 0.45f;
        const float BASE_SHAKE_MULTIPLIER = 1;
        /// <summary>
        /// The kill happens only after the car stays below the screen for this many consecutive
        /// KillPlayerWhenOffScreen calls.
        /// </summary>
        const int FRAME_COUNT_OFFSCREEN_TO_KILL = 3;

        private CarUtilities.eCars m_CurrentCar;
        private int m_FramesOffScreen;
        /// <summary>
        /// Kept so ShakeCar can tell whether an earlier scale shake is still playing.
        /// </summary>
        private Tweener m_CarShakeTweener;
        /// <summary>
        /// Vertical speed saved by GoToCar before it slows the car to 7, restored by
        /// ChangeToNormalSpeed.
        /// </summary>
        private float m_TempCarSpeed;


        [SerializeField] private float m_BulletSpeed = 40f;

        /// <summary>
        /// The horizontal clamp is symmetric, so Initialize limits movement to -7..7 world units.
        /// </summary>
        const float ROAD_WIDTH = 7f;
        const int CAR_SHAKE_VIBRATO = 100;
        const float INVULNERABILITY_TIME = 0.75f;
        const float CHARACTER_FLASH_SPEED = 15f;
        /// <summary>
        /// Runs for 0.75 s; its completion callback is attached in OnStart, not here.
        /// </summary>
        BBDriftTimer m_InvulnerabilityTimer = new BBDriftTimer(INVULNERABILITY_TIME, true);
        /// <summary>
        /// One-shot flag: cleared once the low-HP sound plays, set again by OnPlayerHealed when
        /// health rises above the threshold.
        /// </summary>
        bool m_ShouldPlayLowHpSFX = true;

        public bool IsEnabled => enabled;
        public string Name => gameObject.name;

        public CarUtilities.eCars CurrentCar => m_CurrentCar;
        public PlayerCarsDataManager.CarStats CurrentCarStats { get; private set; }

        public float VerticalSpeed => m_MovementController.VerticalSpeed;

        public PlayerMovementController MovementController => m_MovementController;

        public Cameras.CamerasController CameraController => m_CamerasController;

        public Health.HealthComponent Health => m_PlayerHealth;

        public PickupCollector PickupCollector => m_PickupCollector;

        public BoostController BoostController => m_BoostController;

        public Collider2D Collider => m_MovementController.Collider();

        public CarContext Context => m_CarContext;

        /// <summary>
        /// Reset to 1 by Initialize and by every positive hit.
        /// </summary>
        public float ShakeModifier { get; set; }

        public void OnAwake()
        {
            // Falls back to BUMBLEBEE when nothing is saved; Enum.Parse throws if the saved text
            // is not an eCars name.
            m_CurrentCar = (CarUtilities.eCars)System.Enum.Parse(typeof(CarUtilities.eCars), SaveManager.Instance.Load("PREVIOUS_SELECTED_CHARACTER", CarUtilities.eCars.BUMBLEBEE.ToString()));
            Initialize();
        }

        public void OnStart()
        {
            // Attached here rather than in Initialize, so reinitializing on revival leaves the
            // callback in place.
            m_InvulnerabilityTimer.m_OnDone = InvulnerabilityTimerDone;

            // Firing stays off through the intro until RobotModeTransitionFinished or a revival in
            // robot pose turns it on.
            m_FiringComponent.CanFire = false;
            m_CarContext.PlayIntro();
            CameraController.SwitchCamera(eCameraType.LOADING);
        }

        public void OnUpdate()
        {
            m_BoostController.UpdateBoosts();

            // While invulnerable, the glitch intensity follows a sine wave to flash the character;
            // with a curve value of 0 this is sin(15 × Time.time), swinging between -1 and 1.
            if (m_InvulnerabilityTimer.IsStarted && !m_InvulnerabilityTimer.IsDone)
            {
                m_InvulnerabilityTimer.Update();
                float amount = 1f * Mathf.Sin((CHARACTER_FLASH_SPEED + m_PlayerGlitchSpeedCurve.Evaluate(m_InvulnerabilityTimer.Ratio)) * Time.time);
                m_CarContext.SetGlitchIntensity(amount);
            }
            else
            {
                // Outside invulnerability the glitch is forced to 0 each frame.
                m_CarContext.SetGlitchIntensity(0);
            }

            // Only the main and special firing components are ticked here.
            m_FiringComponent.FixedUpdateFiringComponent(Time.deltaTime);
            m_SpecialFiringComponent.FixedUpdateFiringComponent(Time.deltaTime);
        }

        public void OnPhysicsUpdate() { }
        public void OnLateFixedUpdate() { }

        public void OnLateUpdate()
        {
            KillPlayerWhenOffScreen();
        }
        public void OnFixedUpdate() { }
        public void OnLatePhysicsUpdate() { }

        public void ShakeCamera(float amount) => m_CamerasController.Shake(amount, DAMAGE_SHAKE_DURATION);

        public void Initialize()
        {
            // Reads the car through the service locator's registered PlayerCar rather than through
            // m_CurrentCar directly.
            Singleton<PickupsDataManager>.Instance.SetCurrentCarData(InGameServiceLocator.Instance.GetService<PlayerCar>().CurrentCar);

            // Clears shake and glitch left from a previous life before the rebuild.
            ShakeModifier = BASE_SHAKE_MULTIPLIER;
            m_CamerasController.StopShake();
            m_GlitchEffectController.StopGlitch();

            m_MovementController.MinWorldSpaceHorizontalClamp = -ROAD_WIDTH;
            m_MovementController.MaxWorldSpaceHorizontalClamp = ROAD_WIDTH;

            // Fetched before health and weapon setup, which both read their values from these
            // stats.
            CurrentCarStats = SingletonComponent<PlayerCarsDataManager>.Instance.GetCarStats(CurrentCar);

            m_CarContext.Initialize(CurrentCar);
            // The tire-track positions come from character data, so CarContext must be initialized
            // first.
            m_MovementController.Initialize(new Vector2[] { m_CarContext.CurrentCharacterData.m_LeftTireTrackPosition, m_CarContext.CurrentCharacterData.m_RightTireTrackPosition });

            bool takingDamageOverTime = false;
            m_PlayerHealth.Initialize(CurrentCarStats.HealthData.Health, takingDamageOverTime);

            // Removing before adding leaves a single subscription even though Initialize runs
            // again on every revival.
            m_PlayerHealth.OnHit -= OnPlayerHit;
            m_PlayerHealth.OnHit += OnPlayerHit;

            m_PlayerHealth.OnHealed -= OnPlayerHealed;
            m_PlayerHealth.OnHealed += OnPlayerHealed;

            FiringComponent.FiringData weaponFiringData = new FiringComponent.FiringData();
            weaponFiringData.ProjectilePrefab = m_CarContext.CurrentCharacterData.ProjectilePrefabPath;

            // Per-shot damage spreads the blaster DPS across the fire rate: 5 shots per second
            // gives a 0.2 s cooldown, and 30 DPS then gives 6 damage per shot.
            weaponFiringData.Cooldown = 1f / m_CarContext.CurrentCharacterData.m_ProjectilesPerSeconds;

            float projectilesPerSecond = m_CarContext.CurrentCharacterData.m_ProjectilesPerSeconds;
            weaponFiringData.Damage = CurrentCarStats.WeaponData.BlasterDPS / projectilesPerSecond;

            weaponFiringData.MaxLifetime = 3f;
            weaponFiringData.Rows = 1;
            weaponFiringData.Speed = m_BulletSpeed;

            // Canon anchors are moved per character before they are added as firing locations.
            m_LeftCanon.localPosition = this.Context.CurrentCharacterData.m_LeftFiringAnchor;
            m_RightCanon.localPosition = this.Context.CurrentCharacterData.m_RightFiringAnchor;
            m_FiringComponent.Init(weaponFiringData);
            m_FiringComponent.AlternateBetweenFiringPositions = this.Context.CurrentCharacterData.m_AlternateBetweenFiringPositions;
            // Clearing first keeps entries from piling up across reinitializations; a character
            // with neither gun enabled ends up with no firing locations.
            m_FiringComponent.FiringLocations.Clear();
            if (this.Context.CurrentCharacterData.m_LeftGunEnabled == true)
                m_FiringComponent.FiringLocations.Add(m_LeftCanon);
            if (this.Context.CurrentCharacterData.m_RightGunEnabled == true)
                m_FiringComponent.FiringLocations.Add(m_RightCanon);

            // Special and laser weapons start from default firing data.
            m_SpecialFiringComponent.Init(new FiringComponent.FiringData());
            m_LeftLaserFiringComponent.Init(new FiringComponent.FiringData());
            m_RightLaserFiringComponent.Init(new FiringComponent.FiringData());

            m_HealthBar.Initialize();

            // Initialized last because it takes the character data that CarContext loaded above.
            m_BoostController.Initialize(m_CarContext, CurrentCarStats, m_CarContext.CurrentCharacterData);
        }

        public void GoToRobot()
        {
            // Vertical movement and firing are unlocked only when the robot transition reports
            // completion.
            m_CarContext.GoToRobot(RobotModeTransitionFinished);
        }

        public void GoToCar(bool shouldSkipSlowdown = false)
        {
            m_MovementController.AllowVerticalMovement = false;

            m_CarContext.GoToCar();

            // An end sequence counts as pending when the panel is not yet in BASE_DESTROYED but
            // that action fired within the accepted wait time of 5.
            bool shouldPerformEndSequence = m_InGameInfoPanel.CurrentState != GameModes.Bosses.InGameInfoPanel.eAnimationStates.BASE_DESTROYED && m_InGameInfoPanel.HasActionFiredRecently(GameModes.Bosses.InGameInfoPanel.eAnimationStates.BASE_DESTROYED, animationAcceptedWaitTime: 5);
            // Unless skipped or an end sequence is pending, the car holds a slow speed of 7 until
            // the info panel's sequence ends, and then ChangeToNormalSpeed restores the saved
            // speed.
            if (!shouldPerformEndSequence && !shouldSkipSlowdown)
            {
                m_InGameInfoPanel.m_OnSequenceEnd += ChangeToNormalSpeed;

                m_TempCarSpeed = m_MovementController.VerticalSpeed;
                m_MovementController.VerticalSpeed = 7f;
                m_MovementController.IsHoldingSpeed = true;
            }
            else
            {
                // Switches straight to car movement, passing false where the delayed path passes
                // true.
                m_MovementController.SetToCar(false);
            }

            // On both paths, projectiles are cleared, firing boosts removed and every weapon
            // disabled.
            InGameServiceLocator.Instance.GetService<ProjectileController>().RemoveAllProjectiles();
            m_BoostController.ClearFiringBoosts();
            m_FiringComponent.CanFire = false;
            m_SpecialFiringComponent.CanFire = false;
            m_LeftLaserFiringComponent.CanFire = false;
            m_RightLaserFiringComponent.CanFire = false;
        }

        public void ShakeCar(float intensity = 0.2f, float duration = 1.0f)
        {
            // A new shake starts only when none exists or the last one has stopped; calls during a
            // shake are dropped, not queued.
            if (m_CarShakeTweener == null || !m_CarShakeTweener.isPlaying)
            {
                m_CarShakeTweener = transform.DOShakeScale(duration, intensity, CAR_SHAKE_VIBRATO);
            }
        }

        public void RemoveInvulnerablity()
        {
            // A running shield boost keeps the player invulnerable.
            if (!BoostController.IsActive(Boost.eType.SHIELD))
                m_PlayerHealth.Invulnerable = false;
        }

        public void OnPlayerRevived(CarUtilities.eCars currentCar)
        {
            // Revival can change the car, so m_CurrentCar is replaced before Initialize rebuilds
            // stats, health and weapons, and the invulnerability timer then starts.
            m_CurrentCar = currentCar;
            Initialize();
            m_InvulnerabilityTimer.Start();

            InGameServiceLocator.Instance.GetService<PauseController>().CanPause = true;
            // The car returns to the mode it died in; only the robot pose turns firing back on
            // right away.
            if (m_CarContext.CurrentState.StateId == ROBOT_DEATH_IDLE_STATE_ID)
            {
                m_FiringComponent.CanFire = true;
                m_CarContext.GoToRobot();
            }
            else if (m_CarContext.CurrentState.StateId == CAR_DEATH_IDLE_STATE_ID)
            {
                m_CarContext.GoToCar();
            }

            m_MovementController.OnPlayerRevived();

            m_OnPlayerRevived?.Invoke();
        }

        /// <summary>
        /// The callback goes to CarContext.GoToDeath, and m_OnPlayerDied is invoked afterwards.
        /// </summary>
        public void OnPlayerDeath(System.Action onDeathExplosionComplete)
        {
            InGameServiceLocator.Instance.GetService<ProjectileController>().RemoveAllProjectiles();
            m_BoostController.ClearBoosts();
            m_FiringComponent.CanFire = false;
            m_MovementController.Pause();
            m_CarContext.GoToDeath(onDeathExplosionComplete);
            m_OnPlayerDied?.Invoke();
        }

        /// <summary>
        /// Unlike OnPlayerDeath, this does not pause movement or change the car's state.
        /// </summary>
        public void PauseForDialogue()
        {
            InGameServiceLocator.Instance.GetService<ProjectileController>().RemoveAllProjectiles();
            m_BoostController.ClearBoosts();
            m_FiringComponent.CanFire = false;
        }

        public void GoToDialogue() => m_CarContext.GoToDialogue();

        public void OnBossDefeated()
        {
            m_FiringComponent.CanFire = false;
            m_SpecialFiringComponent.CanFire = false;
            m_LeftLaserFiringComponent.CanFire = false;
            m_RightLaserFiringComponent.CanFire = false;
        }

        public void PlayCharacterRolloutSFX()
        {
            // The random rollout clip receives the voice clip's length as its second argument, or
            // 0 when FindSFX returns null.
            AudioClip characterClip = AudioManager.Instance.FindSFX(Context.CurrentCharacterData.m_CharacterNameSFX);
            AudioManager.Instance.PlaySFX(characterClip);

            float characterDuration = 0;
            if (characterClip != null)
                characterDuration = characterClip.length;
            // Integer Random.Range excludes the upper bound, so any index of the array can be
            // picked.
            AudioManager.Instance.PlaySFX(m_RollOutSFXs[UnityEngine.Random.Range(0, m_RollOutSFXs.Length)], characterDuration);
        }

        public void OnJump()
        {
            AudioManager.Instance.PlaySFX(Context.CurrentCharacterData.m_EngineJumpSFX);
        }

        public void OnLand()
        {
            AudioManager.Instance.PlaySFX(Context.CurrentCharacterData.m_JumpLandingSFX);
        }

        private void RobotModeTransitionFinished()
        {
            m_MovementController.AllowVerticalMovement = true;
            m_FiringComponent.CanFire = true;
        }

        private void OnPlayerHit(float amount)
        {
            // Zero or negative amounts cause no feedback at all.
            if (amount > 0)
            {
                float damage = amount;
                // The raw damage is kept in damage because amount is overwritten with the shake
                // strength looked up by the cameras controller.
                amount = m_CamerasController.LookUpDamageToShake(amount);

                m_CamerasController.Shake(amount, DAMAGE_SHAKE_DURATION);

                float glitchIntensity = 1;
                // For example, 5 damage gives Lerp(0.75, 1, 0.5) = 0.875, and 10 or more stays at
                // 1.
                if (damage < GLITCH_MAX_DAMAGE)
                {
                    glitchIntensity = Mathf.Lerp(MIN_GLITCH_INTENSITY, 1, damage / GLITCH_MAX_DAMAGE);
                }

                // Invulnerability is granted only when the hit's share of max health reaches the
                // configured minimum; for example, 20 damage on 100 max health is 0.2. Smaller
                // hits get the weaker fixed glitch instead.
                if (damage / Health.MaxHealth >= SingletonComponent<PlayerCarsDataManager>.Instance.Config.MinDamageRatioForInvulnerability)
                {
                    m_InvulnerabilityTimer.Start();
                    Health.Invulnerable = true;
                }
                else
                {
                    glitchIntensity = SMALL_DAMAGE_GLITCH_INTENSITY;
                }

                m_GlitchEffectController.StartGlitch(glitchIntensity, DAMAGE_GLITCH_DURATION);
                // The score controller is optional; the hit is only reported when one is assigned.
                if (m_ScoreController != null)
                    m_ScoreController.OnDamageTaken();

                ((BaseCarState)m_CarContext.CurrentState).OnDamageTaken();

                ShakeModifier = 1;

                // Plays once per drop to 20% or below and never on a fatal hit, since current
                // health must still be positive.
                if (Health.Ratio <= LOW_HP_THRESHOLD && Health.CurrentHealth > 0 && m_ShouldPlayLowHpSFX)
                {
                    AudioManager.Instance.PlaySFX(m_LowHPSFX);
                    m_ShouldPlayLowHpSFX = false;
                }
            }
        }

        private void OnPlayerHealed(float amount)
        {
            // Re-arms the low-HP sound only once health is back above the threshold.
            if (Health.Ratio > LOW_HP_THRESHOLD)
                m_ShouldPlayLowHpSFX = true;
        }

        private void KillPlayerWhenOffScreen()
        {
            // Only a living player is checked, and the counter resets when dead or back on screen.
            if (m_PlayerHealth.CurrentHealth > 0)
            {
                // Bottom edge of the orthographic view is camera y minus orthographicSize; a
                // camera at 10 with size 6 gives 4, or 1.5 while shaking.
                float screenBottomY = CameraManager.Instance.MainCamera.transform.position.y - CameraManager.Instance.MainCamera.orthographicSize;
                if (m_CamerasController.IsShaking)
                {
                    screenBottomY -= CAMERA_SHAKE_INSTAKILL_BUFFER;
                }

                // The car's top edge (its centre plus the collider's half-height) must be at or
                // below that line, so the whole car is off screen.
                if (m_CarContext.transform.position.y + m_CarContext.CurrentCollider.bounds.extents.y <= screenBottomY)
                {
                    m_FramesOffScreen++;

                    if (m_FramesOffScreen >= FRAME_COUNT_OFFSCREEN_TO_KILL)
                    {
                        // Invulnerability is cleared first so that the hit for all remaining
                        // health lands.
                        m_PlayerHealth.Invulnerable = false;
                        m_PlayerHealth.Hit(m_PlayerHealth.CurrentHealth);
                    }
                }
                else
                {
                    m_FramesOffScreen = 0;
                }
            }
            else
            {
                m_FramesOffScreen = 0;
            }
        }

        private void InvulnerabilityTimerDone()
        {
            // Works like RemoveInvulnerablity: a running shield boost keeps the player
            // invulnerable.
            if (!BoostController.IsActive(Boost.eType.SHIELD))
                this.Health.Invulnerable = false;
        }

        private void ChangeToNormalSpeed()
        {
            m_MovementController.IsHoldingSpeed = false;
            m_MovementController.VerticalSpeed = m_TempCarSpeed;
            m_MovementController.SetToCar(true);
            // Unsubscribes itself so each subscription made in GoToCar runs only once.
            m_InGameInfoPanel.m_OnSequenceEnd -= ChangeToNormalSpeed;
        }
    }
}
