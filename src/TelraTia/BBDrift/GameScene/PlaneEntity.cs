/*
 * Runs a flying boss that switches between a robot form, which plays helicopter movement patterns,
 * and two plane forms: a dive-and-charge mode and a bomber mode that drops bombs along its path.
 * OnMoveDone is the hub of the state machine. Each finished movement either starts the next charge
 * or bomb pass through timers (start wait, then warning, then PlayCharge, then end wait) or hands
 * off to SelectNextMode. SelectNextMode picks whichever mode is furthest below its configured
 * share of time, using seconds that Update accumulates per mode. Init must run before Update,
 * because it seeds those timings, fetches services and creates the warning object.
 */
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Enemy;
using TelraTia.BBDrift.GameScene.Cameras;
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    public class PlaneEntity : FlyingBossEntity
    {
        /// <summary>
        /// How a charge's start and end anchors are chosen in CalculateCharge: fixed from the
        /// pattern, or aimed through the player's current viewport position.
        /// </summary>
        public enum eChargeType
        {
            NORMAL,
            AIMED_RANDOM,
            AIMED_FROM,
            AIMED_TO,
        }

        /// <summary>
        /// One straight pass across the screen. m_From and m_To are anchors where 0..1 spans the
        /// screen on each axis. The three wait times run in order: start wait, then warning, then
        /// end wait after the move. A warning duration of 0 skips the warning in ShowWarning.
        /// </summary>
        [Serializable]
        public struct sCharge
        {
            public PlaneEntity.eChargeType m_Type;

            public UnityEngine.Vector2 m_From;

            public UnityEngine.Vector2 m_To;

            public float m_StartWaitTime;

            public float m_WarningDuration;

            public float m_ChargeDuration;

            public float m_EndWaitTime;

            public DG.Tweening.Ease m_EaseType;
        }

        [Serializable]
        public struct sChargePattern
        {
            /// <summary>
            /// Matched by ID against HelicopterPatternConfig in LoadConfigs, and also compared in
            /// GetNextChargePattern to avoid picking the same pattern twice in a row.
            /// </summary>
            public string ID;

            /// <summary>
            /// Overwritten from config in LoadConfigs when the ID is found there; a pattern is
            /// eligible once m_CurrentDifficulty is at least this value.
            /// </summary>
            public int Difficulty;

            public System.Collections.Generic.List<TelraTia.BBDrift.GameScene.PlaneEntity.sCharge> m_Charges;
        }

        /// <summary>
        /// One bomber pass: the flight line plus the bomb positions dropped along it. Bomb
        /// positions are mapped through the square-screen conversion, so their layout keeps its
        /// proportions on any screen width.
        /// </summary>
        [Serializable]
        public struct sChargeBombCombo
        {
            public TelraTia.BBDrift.GameScene.PlaneEntity.sCharge Movement;

            public BombPattern BombPattern;
        }

        /// <summary>
        /// Bomber counterpart of sChargePattern, consumed one combo per pass through
        /// m_CurrentBombingPatternIndex.
        /// </summary>
        [Serializable]
        public struct sBombimgPattern
        {
            public string ID;

            public int Difficulty;

            public System.Collections.Generic.List<TelraTia.BBDrift.GameScene.PlaneEntity.sChargeBombCombo> m_Charges;
        }

        /// <summary>
        /// Sequence is the starting mode and is never timed. In SelectNextMode it scores -1, so it
        /// wins only if no other mode scores higher.
        /// </summary>
        public enum ePlaneMode
        {
            Sequence,
            Heli,
            Charging,
            Bomber,
        }

        private const float PLANE_CHARGE_INTRO_DURATION = 2f;
        private const float PLANE_WARNING_POSITIONING_DURATION = 1f;
        /// <summary>
        /// World-unit margin that pushes path endpoints past the screen edge, so the plane enters
        /// and leaves fully out of view.
        /// </summary>
        private const float PLANE_SIZE_BUFFER = 25f;
        private const float WARNING_EDGE_BUFFER = 1f;
        private const float JET_CAMERA_SHAKE_INTENSITY = 0.15f;
        /// <summary>
        /// Fallback drop height for bombs whose pattern gives no positive DropHeight.
        /// </summary>
        private const float BOMB_DROP_HEIGHT = 50f;

        [SerializeField]
        protected Transform m_ColliderTransform;
        [SerializeField]
        protected SpeedLine m_SpeedLines;
        /// <summary>
        /// Instantiated in Init and parented to the camera mover, so PositionWarning sets local,
        /// camera-relative positions.
        /// </summary>
        protected RammerWarning m_Warning;
        [SerializeField]
        protected string m_WarningPrefabID;
        [SerializeField]
        protected string m_SkyBombPrefabID;
        [SerializeField]
        private Transform m_Shadow;

        [Header("Audio")]
        [SerializeField]
        protected AudioClip m_ChargeClip;
        [SerializeField]
        protected AudioClip m_TransformToPlaneSFX;
        [SerializeField]
        protected AudioClip m_TransformToRobotSFX;

        protected ePlaneMode m_CurrentMode;
        protected ePlaneMode m_PreviousMode;
        protected PlaneConfig m_Configs;
        protected RoadObjectPool m_Pool;
        private CamerasController m_CamerasController;
        /// <summary>
        /// Set when SelectNextMode flies the plane back to its Intro position after a plane mode;
        /// cleared once a new plane transformation finishes, so the fly-back happens once per plane
        /// phase.
        /// </summary>
        private bool m_HasResetPosition;
        private sChargePattern m_CurrentChargePattern;
        private sCharge m_CurrentCharge;
        /// <summary>
        /// Index of the next charge to play; PlayCharge increments it after launching, so
        /// OnMoveDone compares it to the count to detect the last charge.
        /// </summary>
        private int m_CurrentChargePatternIndex;
        /// <summary>
        /// True while the robot-to-plane transformation before a dive runs; Update drifts the
        /// entity upward during that time.
        /// </summary>
        private bool m_IsAboutToCharge;
        private sBombimgPattern m_CurrentBombingPattern;
        private BombPattern m_CurrentBombs;
        private int m_CurrentBombingPatternIndex;
        /// <summary>
        /// True only while a bomber pass is in flight; gates UpdateBombing and is cleared in
        /// OnMoveDone.
        /// </summary>
        private bool m_BombingInitiated;
        /// <summary>
        /// Bomb count at the start of a pass; the denominator UpdateBombing uses to spread drops
        /// over the movement.
        /// </summary>
        private int m_BombStartingCount;
        private ProjectileController m_ProjectileController;
        /// <summary>
        /// -1 or +1: the side the bomber flies off toward, opposite the side it starts on.
        /// </summary>
        private float m_BankDirection;
        /// <summary>
        /// Looping fly sound whose stereo pan Update keeps matched to the x position.
        /// </summary>
        private AudioSource m_CurrentFlyAudioSource;

        [SerializeField]
        protected List<Transform> m_FiringLocations = new List<Transform>();
        [SerializeField]
        protected List<ParticleSystem> m_PlaneTrailParticles = new List<ParticleSystem>();

        [Space]
        [Header("Charging Patterns")]
        [SerializeField]
        protected List<sChargePattern> m_ChargingPatterns = new List<sChargePattern>();

        [Header("Bomber Patterns")]
        [SerializeField]
        protected List<sBombimgPattern> m_BombingPatterns = new List<sBombimgPattern>();

        /// <summary>
        /// Seconds spent in each mode. Init seeds each entry with Mathf.Epsilon so the total in
        /// GetModePercentageOffTarget is never zero.
        /// </summary>
        protected Dictionary<ePlaneMode, float> m_TimeSpentPerModes = new Dictionary<ePlaneMode, float>();
        private Timer m_ChargeStartTimer = new Timer(0f, false);
        private Timer m_ChargeEndTimer = new Timer(0f, false);
        private Timer m_WarningTimer = new Timer(0f, false);
        /// <summary>
        /// Upward drift speed in world units per second while m_IsAboutToCharge is set.
        /// </summary>
        private float m_ChargeBackSpeed = 3f;
        /// <summary>
        /// [0] is the start anchor and [1] the end anchor of the current pass in 0..1 screen space,
        /// filled by CalculateCharge.
        /// </summary>
        private Vector2[] m_CurrentChargeCalculated = new Vector2[2];
        /// <summary>
        /// Bomb positions still to drop on this pass, sorted nearest-to-start first, so they fall
        /// in the order the plane reaches them.
        /// </summary>
        private List<Vector2> m_BombWaitingToDrop = new List<Vector2>();

        public UnityEngine.Transform Shadow
        {
            set
            {
                m_Shadow = value;
            }
        }

        /// <summary>
        /// Timers are ticked here, so their OnDone callbacks fire from this Update. Bomb drops and
        /// mode timing also advance per frame.
        /// </summary>
        protected override void Update()
        {
            base.Update();
            if (m_ChargeStartTimer != null)
            {
                m_ChargeStartTimer.Update();
            }
            if (m_ChargeEndTimer != null)
            {
                m_ChargeEndTimer.Update();
            }
            if (m_WarningTimer != null)
            {
                m_WarningTimer.Update();
            }
            // Keeps the 2D collider over the animated collider transform by offsetting it by the
            // child's distance from the root.
            m_Collider.offset = new Vector2(m_ColliderTransform.position.x - transform.position.x, m_ColliderTransform.position.y - transform.position.y);
            if (m_IsAboutToCharge)
            {
                transform.Translate(Vector3.up * m_ChargeBackSpeed * Time.deltaTime);
            }
            UpdateModeRatios();
            UpdateBombing();
            AudioManager.Instance.ChangePaning(m_CurrentFlyAudioSource, transform.position.x);
        }

        /// <summary>
        /// Sets up the mode timing table, services and the warning object. The warning is created
        /// from a loaded prefab and hidden until PositionWarning turns it on.
        /// </summary>
        public override void Init()
        {
            base.Init();
            m_Pool = InGameServiceLocator.Instance.GetService<RoadObjectPool>();
            m_TimeSpentPerModes.Clear();
            if (m_SpeedLines != null)
            {
                m_SpeedLines.Init();
            }
            // Every mode gets an entry here, so the indexer in UpdateModeRatios never meets a
            // missing key.
            foreach (ePlaneMode mode in Enum.GetValues(typeof(ePlaneMode)))
            {
                m_TimeSpentPerModes.Add(mode, Mathf.Epsilon);
            }
            m_ProjectileController = InGameServiceLocator.Instance.GetService<ProjectileController>();
            m_Warning = Instantiate(SingletonComponent<LoadingManager>.Instance.GetAsset(m_WarningPrefabID) as GameObject).GetComponent<RammerWarning>();
            m_Warning.gameObject.SetActive(false);
            // Parenting to the camera mover makes the warning scroll with the camera, which is why
            // PositionWarning works in local coordinates.
            m_Warning.transform.SetParent(PlayerCar.MovementController.CameraMover.transform);
            m_ChargeStartTimer.m_OnDone = new Timer.OnDone(ShowWarning);
            m_CamerasController = InGameServiceLocator.Instance.GetService<CamerasController>();
        }

        /// <summary>
        /// A collider of type 0 takes the player car's whole current health, so touching it is
        /// fatal.
        /// </summary>
        public override void DoTriggerEnter(ICollisionHandler other)
        {
            base.DoTriggerEnter(other);
            if ((int)other.ColliderType() == 0)
            {
                PlayerCar.Health.Hit(PlayerCar.Health.CurrentHealth);
            }
        }

        public override void OnIntroDone()
        {
            m_MovementController.SetMovement(HeliMovementController.eMovementType.Intro, 0, 0, 0.75f, Ease.InOutCubic);
        }

        /// <summary>
        /// Copies difficulty values from the helicopter pattern config onto the serialized
        /// helicopter, charge and bomb patterns whose IDs match. For duplicate IDs in the config,
        /// the first entry wins. Patterns whose ID is missing keep their serialized difficulty.
        /// </summary>
        protected override void LoadConfigs()
        {
            m_PatternConfig = Singleton<ConfigLoader>.Instance.HelicopterPatternConfig;
            Dictionary<string, HelicopterPatternConfig.Pattern> patternsById = new Dictionary<string, HelicopterPatternConfig.Pattern>();
            List<HelicopterPatternConfig.Pattern> patterns = m_PatternConfig.ActiveConfig.Patterns;
            for (int i = 0; i < patterns.Count; i++)
            {
                if (!patternsById.ContainsKey(patterns[i].ID))
                {
                    patternsById.Add(patterns[i].ID, patterns[i]);
                }
            }
            for (int i = 0; i < m_Patterns.Count; i++)
            {
                if (patternsById.ContainsKey(m_Patterns[i].ID))
                {
                    // List elements are structs, so each one is copied out, changed and written
                    // back; assigning through the indexer would not compile.
                    FlyingBossEntity.sPattern pattern = m_Patterns[i];
                    pattern.Difficulty = patternsById[m_Patterns[i].ID].Difficulty;
                    m_Patterns[i] = pattern;
                }
            }
            for (int i = 0; i < m_ChargingPatterns.Count; i++)
            {
                if (patternsById.ContainsKey(m_ChargingPatterns[i].ID))
                {
                    sChargePattern chargePattern = m_ChargingPatterns[i];
                    chargePattern.Difficulty = patternsById[m_ChargingPatterns[i].ID].Difficulty;
                    m_ChargingPatterns[i] = chargePattern;
                }
            }
            for (int i = 0; i < m_BombingPatterns.Count; i++)
            {
                if (patternsById.ContainsKey(m_BombingPatterns[i].ID))
                {
                    sBombimgPattern bombingPattern = m_BombingPatterns[i];
                    bombingPattern.Difficulty = patternsById[m_BombingPatterns[i].ID].Difficulty;
                    m_BombingPatterns[i] = bombingPattern;
                }
            }
            m_Configs = Singleton<ConfigLoader>.Instance.PlaneConfig;
        }

        protected override void InitFiring()
        {
            m_FiringComponent.Init(m_Configs, m_CurrentDifficulty, m_FiringLocations);
            base.InitFiring();
        }

        /// <summary>
        /// Health is scaled by the global boss multiplier. The boss starts invulnerable with its
        /// bar hidden until SelectFirstMode runs after the opening transformation.
        /// </summary>
        protected override void InitHealth()
        {
            m_HealthComponent.Initialize(m_Configs.Health[m_CurrentDifficulty] * Singleton<GlobalDifficultyScaler>.Instance.BossHealthMultiplier, false);
            m_HealthComponent.Invulnerable = true;
            m_HealthBar.Hide();
            base.InitHealth();
        }

        /// <summary>
        /// Stopping the timers keeps their queued callbacks from starting new charges after death.
        /// </summary>
        protected override void OnDeath()
        {
            base.OnDeath();
            m_ChargeStartTimer.Stop();
            m_ChargeEndTimer.Stop();
            m_WarningTimer.Stop();
        }

        /// <summary>
        /// Decides what follows each finished movement. The first Intro transforms to robot form
        /// and picks the first mode. A finished ChargeMovement either queues the next charge or
        /// bomb pass, or leaves the mode once the pattern is exhausted. Any other movement advances
        /// the helicopter sequence or leaves the mode when it runs out.
        /// </summary>
        protected override void OnMoveDone(HeliMovementController.eMovementType type)
        {
            if (!m_IsAlive)
            {
                return;
            }
            if (type == HeliMovementController.eMovementType.Intro && m_CurrentMode == ePlaneMode.Sequence)
            {
                m_MovementController.TransformToRobot(new Action<string>(SelectFirstMode));
                if (m_TransformToRobotSFX != null)
                {
                    AudioManager.Instance.PlaySFX(m_TransformToRobotSFX);
                }
                return;
            }
            if (type == HeliMovementController.eMovementType.ChargeMovement)
            {
                if (m_CurrentMode == ePlaneMode.Charging)
                {
                    // An empty ID means no pattern was chosen; either that or a past-the-end index
                    // ends Charging mode after the last charge's end wait.
                    if (string.IsNullOrEmpty(m_CurrentChargePattern.ID) || m_CurrentChargePatternIndex >= m_CurrentChargePattern.m_Charges.Count)
                    {
                        m_SpeedLines.Hide();
                        if (m_CurrentCharge.m_EndWaitTime > 0f)
                        {
                            m_ChargeEndTimer.Start(m_CurrentCharge.m_EndWaitTime);
                            // The callback is assigned after Start; this works because the timer
                            // only calls it later, from Update.
                            m_ChargeEndTimer.m_OnDone = new Timer.OnDone(SelectNextMode);
                        }
                        else
                        {
                            SelectNextMode();
                        }
                    }
                    else if (m_CurrentCharge.m_EndWaitTime > 0f)
                    {
                        m_ChargeEndTimer.Start(m_CurrentCharge.m_EndWaitTime);
                        m_ChargeEndTimer.m_OnDone = new Timer.OnDone(StartChargeDelayTimer);
                    }
                    else
                    {
                        StartChargeDelayTimer();
                    }
                }
                else if (m_CurrentMode == ePlaneMode.Bomber)
                {
                    // Stops UpdateBombing while the next pass is prepared; PlayCharge sets it
                    // again when the plane launches.
                    m_BombingInitiated = false;
                    if (string.IsNullOrEmpty(m_CurrentBombingPattern.ID) || m_CurrentBombingPatternIndex >= m_CurrentBombingPattern.m_Charges.Count)
                    {
                        if (m_CurrentCharge.m_EndWaitTime > 0f)
                        {
                            m_ChargeEndTimer.Start(m_CurrentCharge.m_EndWaitTime);
                            m_ChargeEndTimer.m_OnDone = new Timer.OnDone(SelectNextMode);
                        }
                        else
                        {
                            SelectNextMode();
                        }
                    }
                    else
                    {
                        // Loads the combo at the current index. Its own end wait is then used
                        // before the start wait, so this combo's m_EndWaitTime acts as a delay
                        // before it rather than after.
                        m_CurrentCharge = m_CurrentBombingPattern.m_Charges[m_CurrentBombingPatternIndex].Movement;
                        m_CurrentBombs = m_CurrentBombingPattern.m_Charges[m_CurrentBombingPatternIndex].BombPattern;
                        m_BombWaitingToDrop.Clear();
                        m_BombWaitingToDrop = new List<Vector2>(m_CurrentBombs.m_Positions);
                        // The start anchor uses full-width coordinates while bombs use square
                        // coordinates, matching how each is later placed in world space.
                        Vector3 startPos = ScreenCoordsToAnchors(m_CurrentCharge.m_From, false);
                        m_BombWaitingToDrop.Sort((x, y) =>
                            Vector2.Distance(startPos, ScreenCoordsToAnchors(x, true)).CompareTo(Vector2.Distance(startPos, ScreenCoordsToAnchors(y, true))));
                        m_BombStartingCount = m_BombWaitingToDrop.Count;
                        if (m_CurrentCharge.m_EndWaitTime > 0f)
                        {
                            m_ChargeEndTimer.Start(m_CurrentCharge.m_EndWaitTime);
                            m_ChargeEndTimer.m_OnDone = new Timer.OnDone(StartChargeDelayTimer);
                        }
                        else
                        {
                            StartChargeDelayTimer();
                        }
                    }
                }
            }
            else if (string.IsNullOrEmpty(m_CurrentPattern.ID) || m_CurrentSequenceIndex >= m_CurrentPattern.Sequences.Count)
            {
                SelectNextMode();
            }
            else
            {
                PlayNextSequence();
            }
        }

        /// <summary>
        /// Callback for the opening robot transformation: the boss becomes damageable only now.
        /// </summary>
        private void SelectFirstMode(string anim)
        {
            m_HealthComponent.Invulnerable = false;
            if (m_HealthBar != null)
            {
                m_HealthBar.Show();
            }
            SelectNextMode();
        }

        /// <summary>
        /// Second step of each pass: idles the plane, waits m_StartWaitTime if positive, then goes
        /// to the warning in Charging mode. Bomber mode goes straight to PlayCharge with no
        /// warning.
        /// </summary>
        private void StartChargeDelayTimer()
        {
            m_MovementController.ResetPlaneToIdle();
            if (m_CurrentCharge.m_StartWaitTime > 0f)
            {
                m_ChargeStartTimer.Start(m_CurrentCharge.m_StartWaitTime);
                if (m_CurrentMode == ePlaneMode.Charging)
                {
                    m_ChargeStartTimer.m_OnDone = new Timer.OnDone(ShowWarning);
                }
                else if (m_CurrentMode == ePlaneMode.Bomber)
                {
                    m_ChargeStartTimer.m_OnDone = new Timer.OnDone(PlayCharge);
                }
            }
            else if (m_CurrentMode == ePlaneMode.Charging)
            {
                ShowWarning();
            }
            else if (m_CurrentMode == ePlaneMode.Bomber)
            {
                PlayCharge();
            }
        }

        /// <summary>
        /// Sequence time is never counted, so the opening does not skew the mode balance.
        /// </summary>
        private void UpdateModeRatios()
        {
            if (m_CurrentMode != ePlaneMode.Sequence)
            {
                m_TimeSpentPerModes[m_CurrentMode] += Time.deltaTime;
            }
        }

        /// <summary>
        /// Spreads the pending bombs evenly over the pass by movement progress. Example with 4
        /// bombs: the thresholds are 1 - 4/4 = 0, then 0.25, 0.5 and 0.75, so drops happen once
        /// progress passes each one. The while loop releases several bombs in one frame if progress
        /// jumps past more than one threshold.
        /// </summary>
        private void UpdateBombing()
        {
            if (m_CurrentMode != ePlaneMode.Bomber || !m_BombingInitiated)
            {
                return;
            }
            float movementRatio = m_MovementController.CurrentMovementRatio;
            if (m_BombWaitingToDrop.Count > 0)
            {
                while (movementRatio > 1f - (float)m_BombWaitingToDrop.Count / (float)m_BombStartingCount)
                {
                    Vector2 bombPosition = ScreenCoordsToAnchors(m_BombWaitingToDrop[0], true);
                    m_BombWaitingToDrop.RemoveAt(0);
                    GameObject bomb = m_Pool.GetProjectile(m_SkyBombPrefabID);
                    if (bomb != null)
                    {
                        // Square-screen anchor coordinates plus the movement controller's screen
                        // centre give the world position; z of -35 matches the plane's layer used
                        // for warnings.
                        bomb.transform.position = new Vector3(bombPosition.x, bombPosition.y, -35f);
                        bomb.transform.position += m_MovementController.ScreenCenter;
                        SkyProjectileComponent projectile = bomb.GetComponent<SkyProjectileComponent>();
                        if (projectile != null)
                        {
                            projectile.Init(m_CurrentBombs.DropHeight > 0f ? m_CurrentBombs.DropHeight : BOMB_DROP_HEIGHT, m_Configs.BombDropDamage[m_CurrentDifficulty]);
                            m_ProjectileController.Add(projectile);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns how far a mode's share of total time falls below its target. For example, a
        /// target of 0.4 with 10 of 20 seconds spent gives 0.4 - 0.5 = -0.1. Larger values mean the
        /// mode is more overdue; Sequence and an empty table return -1.
        /// </summary>
        private float GetModePercentageOffTarget(PlaneEntity.ePlaneMode mode)
        {
            if (m_TimeSpentPerModes.Count == 0 || mode == ePlaneMode.Sequence)
            {
                return -1f;
            }
            float modeTime = 0f;
            float totalTime = 0f;
            foreach (KeyValuePair<ePlaneMode, float> entry in m_TimeSpentPerModes)
            {
                if (entry.Key == mode)
                {
                    modeTime += entry.Value;
                }
                totalTime += entry.Value;
            }
            float targetRatio = 0f;
            switch (mode)
            {
                case ePlaneMode.Bomber:
                    targetRatio = m_Configs.TargetRatioBomberMode;
                    break;
                case ePlaneMode.Charging:
                    targetRatio = m_Configs.TargetRatioPlaneMode;
                    break;
                case ePlaneMode.Heli:
                    targetRatio = m_Configs.TargetRatioRobotMode;
                    break;
            }
            return targetRatio - modeTime / totalTime;
        }

        /// <summary>
        /// Picks the next mode. When leaving a plane mode for the first time, it first flies back
        /// to the Intro position with trails off and returns. The next OnMoveDone then calls back
        /// in, with m_HasResetPosition set, to make the real choice.
        /// </summary>
        private void SelectNextMode()
        {
            if (!m_HasResetPosition && (m_CurrentMode == ePlaneMode.Bomber || m_CurrentMode == ePlaneMode.Charging))
            {
                m_HasResetPosition = true;
                TurnTrailsOff();
                m_MovementController.SetMovement(HeliMovementController.eMovementType.Intro, 0, 0, 0.75f, Ease.InOutCubic);
                m_MovementController.OnNextPositionSet = new Action(TurnTrailsOn);
                return;
            }
            if (m_Shadow != null)
            {
                m_Shadow.gameObject.SetActive(false);
            }
            List<KeyValuePair<ePlaneMode, float>> modeOffsets = new List<KeyValuePair<ePlaneMode, float>>();
            foreach (ePlaneMode mode in Enum.GetValues(typeof(ePlaneMode)))
            {
                modeOffsets.Add(new KeyValuePair<ePlaneMode, float>(mode, GetModePercentageOffTarget(mode)));
            }
            // Sorts descending, so index 0 is the mode furthest under its target ratio.
            modeOffsets.Sort((first, second) => second.Value.CompareTo(first.Value));
            // The previous mode lets TriggerRobotChange know whether a plane-to-robot
            // transformation is needed.
            m_PreviousMode = m_CurrentMode;
            m_CurrentMode = modeOffsets[0].Key;
            switch (m_CurrentMode)
            {
                case ePlaneMode.Charging:
                    TriggerPlaneCharge();
                    break;
                case ePlaneMode.Heli:
                    TriggerRobotChange();
                    break;
                case ePlaneMode.Bomber:
                    TriggerBomberRun();
                    break;
            }
        }

        /// <summary>
        /// Mathf.Sign returns 1 for 0, so a plane at x = 0 gets a bank direction of -1 and leaves
        /// to the left; at x = 3 it also leaves left, and at x = -3 it leaves right.
        /// </summary>
        private void TriggerBomberRun()
        {
            m_HealthComponent.Invulnerable = true;
            m_BankDirection = -Mathf.Sign(m_MovementController.transform.position.x);
            m_MovementController.BankPlane(m_BankDirection > 0f);
            m_MovementController.TransformToPlane(new Action<string>(OnTransformationDone));
            if (m_TransformToPlaneSFX != null)
            {
                AudioManager.Instance.PlaySFX(m_TransformToPlaneSFX);
            }
        }

        /// <summary>
        /// Receives the name of the finished transformation clip. Only these exact clip names act;
        /// any other clip name does nothing.
        /// </summary>
        private void OnTransformationDone(string anim)
        {
            if (anim == "Transform_PlaneToRobot")
            {
                m_HealthComponent.Invulnerable = false;
                if (m_HealthBar != null)
                {
                    m_HealthBar.Show();
                }
                CalculateNextPattern();
                PlayNextSequence();
            }
            else if (m_CurrentMode == ePlaneMode.Bomber && anim == "Transformation_RobotToPlane")
            {
                // Clearing the flag makes the next SelectNextMode fly the plane back to its Intro
                // position first.
                m_HasResetPosition = false;
                StartBombingRun();
            }
            else if (m_CurrentMode == ePlaneMode.Charging && anim == "Transformation_RobotToPlane")
            {
                m_HasResetPosition = false;
                m_IsAboutToCharge = false;
                StartPlaneDive();
            }
        }

        /// <summary>
        /// After a plane mode the plane must transform back before a helicopter pattern can start;
        /// OnTransformationDone then chooses and plays it. From robot form it starts a pattern
        /// directly.
        /// </summary>
        private void TriggerRobotChange()
        {
            if (m_PreviousMode == ePlaneMode.Bomber || m_PreviousMode == ePlaneMode.Charging)
            {
                m_MovementController.TransformToRobot(new Action<string>(OnTransformationDone));
                if (m_TransformToRobotSFX != null)
                {
                    AudioManager.Instance.PlaySFX(m_TransformToRobotSFX);
                }
                TurnTrailsOff();
            }
            else
            {
                CalculateNextPattern();
                PlayNextSequence();
            }
        }

        /// <summary>
        /// Starts the dive setup. The plane transforms while drifting upward, and a vertical
        /// warning spans the whole screen at its current x for the full transformation time. The
        /// warning gets no callback, so the warning timer keeps whatever OnDone it already had.
        /// </summary>
        private void TriggerPlaneCharge()
        {
            m_HealthComponent.Invulnerable = true;
            float transformDuration = m_MovementController.TransformToPlane(new Action<string>(OnTransformationDone));
            if (m_TransformToPlaneSFX != null)
            {
                AudioManager.Instance.PlaySFX(m_TransformToPlaneSFX);
            }
            m_IsAboutToCharge = true;
            float screenWidth = m_MovementController.ScreenSizeX;
            // Maps the centred world x to a 0..1 anchor. For example, screen width 20 and x = 5
            // gives (5 + 10) / 20 = 0.75.
            float anchorX = (transform.position.x + screenWidth / 2f) / screenWidth;
            Vector2 startAnchor = new Vector2(anchorX, 1f);
            Vector2 endAnchor = new Vector2(anchorX, 0f);
            ShowWarning(startAnchor, endAnchor, transformDuration, null);
            m_CamerasController.Shake(0.075f, transformDuration);
        }

        /// <summary>
        /// Flies the bomber off the side it banked toward before the first pass. For example,
        /// screen width 40 and direction -1 give a target x of -20 - 25 = -45.
        /// </summary>
        private void StartBombingRun()
        {
            if (m_HealthBar != null)
            {
                m_HealthBar.Hide();
            }
            TurnTrailsOff();
            Vector3 target = new Vector3(m_MovementController.ScreenSizeX / 2f * m_BankDirection + PLANE_SIZE_BUFFER * m_BankDirection, 0f, 0f);
            m_MovementController.SetAtoBMovement(m_MovementController.transform.position, target, 1f, false, false, null, Ease.InQuart);
            m_CurrentBombingPattern = GetNextBombPattern();
            m_CurrentBombingPatternIndex = 0;
            m_CurrentFlyAudioSource = AudioManager.Instance.PlayPaningSFX(m_ChargeClip, transform.position.x, 0.1f);
        }

        private void StartPlaneDive()
        {
            TurnTrailsOn();
            if (m_HealthBar != null)
            {
                m_HealthBar.Hide();
            }
            // Dives straight down past the bottom edge by PLANE_SIZE_BUFFER; the charge pattern is
            // chosen now, and the charges start when this move finishes.
            Vector3 target = new Vector3(m_MovementController.transform.position.x, -m_MovementController.ScreenSizeY / 2f - PLANE_SIZE_BUFFER, 0f);
            m_MovementController.SetAtoBMovement(m_MovementController.transform.position, target, 1f, false, false, null, Ease.InOutCubic);
            m_CurrentChargePattern = GetNextChargePattern();
            m_CurrentChargePatternIndex = 0;
            m_CamerasController.Shake(JET_CAMERA_SHAKE_INTENSITY, 1f);
            m_CurrentFlyAudioSource = AudioManager.Instance.PlayPaningSFX(m_ChargeClip, transform.position.x, 0.1f);
        }

        /// <summary>
        /// Converts 0..1 anchors to centred world coordinates shifted by the camera's Y offset,
        /// then pushes both ends outward along the line by PLANE_SIZE_BUFFER. For example, width 20
        /// and anchors (0,0.5) to (1,0.5) with no offset give (-10,0) and (10,0), which become
        /// (-35,0) and (35,0).
        /// </summary>
        private UnityEngine.Vector3[] ScreenEdgeCoordsToOffScreenAnchors(UnityEngine.Vector3 fromPoint, UnityEngine.Vector3 toPoint, bool useSquareScreen = false)
        {
            float width = m_MovementController.ScreenSizeX;
            float height = m_MovementController.ScreenSizeY;
            Vector3 from = new Vector3(fromPoint.x * width - width / 2f, fromPoint.y * height - height / 2f + m_MovementController.CameraYOffset);
            Vector3 to = new Vector3(toPoint.x * width - width / 2f, toPoint.y * height - height / 2f + m_MovementController.CameraYOffset);
            Vector3 direction = (to - from).normalized;
            from += -direction * PLANE_SIZE_BUFFER;
            to += direction * PLANE_SIZE_BUFFER;
            return new Vector3[] { from, to };
        }

        /// <summary>
        /// Same conversion without the off-screen push. With useSquareScreen, height is used as
        /// width too, so x = 0.5 stays at centre while 0..1 spans a square region.
        /// </summary>
        private UnityEngine.Vector3 ScreenCoordsToAnchors(UnityEngine.Vector3 position, bool useSquareScreen = false)
        {
            float width = 0f;
            float height = m_MovementController.ScreenSizeY;
            if (useSquareScreen)
            {
                width = height;
            }
            else
            {
                width = m_MovementController.ScreenSizeX;
            }
            return new Vector3(position.x * width - width / 2f, position.y * height - height / 2f + m_MovementController.CameraYOffset);
        }

        /// <summary>
        /// Begins the current charge: resolves its path, then shows the warning and lets the
        /// warning timer call PlayCharge. With no warning duration it charges at once.
        /// </summary>
        private void ShowWarning()
        {
            m_CurrentCharge = m_CurrentChargePattern.m_Charges[m_CurrentChargePatternIndex];
            CalculateCharge(m_CurrentCharge);
            if (m_CurrentCharge.m_WarningDuration > 0f)
            {
                PositionWarning(m_CurrentChargeCalculated[0], m_CurrentChargeCalculated[1], m_CurrentCharge.m_WarningDuration);
                m_WarningTimer.m_OnDone = new Timer.OnDone(PlayCharge);
            }
            else
            {
                PlayCharge();
            }
        }

        private void ShowWarning(UnityEngine.Vector2 startAnchor, UnityEngine.Vector2 endAnchor, float duration, Action callback = null)
        {
            PositionWarning(startAnchor, endAnchor, duration);
            if (callback != null)
            {
                m_WarningTimer.m_OnDone = new Timer.OnDone(callback.Invoke);
            }
        }

        /// <summary>
        /// Same anchor-to-world mapping as the non-square conversion, with z fixed at -35.
        /// </summary>
        private UnityEngine.Vector3 CalculateScreenToWorldPosition(UnityEngine.Vector2 screenAnchor)
        {
            float width = m_MovementController.ScreenSizeX;
            float height = m_MovementController.ScreenSizeY;
            float x = screenAnchor.x * width - width / 2f;
            float y = screenAnchor.y * height - height / 2f + m_MovementController.CameraYOffset;
            return new Vector3(x, y, -35f);
        }

        /// <summary>
        /// Places the warning at the end of the path, steps it back one unit toward the start and
        /// points its up axis along the path. The euler reset then keeps only the z rotation, so it
        /// lies flat in the 2D plane. The warning timer runs for the same duration as the
        /// animation.
        /// </summary>
        private void PositionWarning(UnityEngine.Vector2 startAnchor, UnityEngine.Vector2 endAnchor, float duration)
        {
            Vector3 endPosition = CalculateScreenToWorldPosition(endAnchor);
            Vector3 startPosition = CalculateScreenToWorldPosition(startAnchor);
            m_Warning.transform.localPosition = endPosition;
            Vector3 direction = (endPosition - startPosition).normalized;
            m_Warning.transform.localPosition += -1f * direction;
            m_Warning.transform.up = direction;
            m_Warning.transform.eulerAngles = Vector3.forward * m_Warning.transform.eulerAngles.z;
            m_Warning.AnimationDuration = duration;
            m_Warning.gameObject.SetActive(true);
            m_Warning.Trigger();
            m_Warning.m_OnAnimationDone = new Action<string>(OnWarningAnimationDone);
            m_WarningTimer.Start(duration);
        }

        private void OnWarningAnimationDone(string clip)
        {
            m_Warning.gameObject.SetActive(false);
        }

        /// <summary>
        /// Launches the plane along the resolved path. Bomber mode resolves the path here because
        /// it never passes through ShowWarning. Each branch then advances its own pattern index,
        /// which OnMoveDone checks when the move ends.
        /// </summary>
        private void PlayCharge()
        {
            AudioManager.Instance.PlaySFX(m_ChargeClip);
            bool isBomber = m_CurrentMode == ePlaneMode.Bomber;
            if (isBomber)
            {
                CalculateCharge(m_CurrentCharge);
            }
            Vector3[] anchors = ScreenEdgeCoordsToOffScreenAnchors(m_CurrentChargeCalculated[0], m_CurrentChargeCalculated[1], false);
            // The shadow is passed only in bomber mode.
            m_MovementController.SetAtoBMovement(anchors[0], anchors[1], m_CurrentCharge.m_ChargeDuration, true, true, isBomber ? m_Shadow : null, m_CurrentCharge.m_EaseType);
            if (isBomber)
            {
                if (m_Shadow != null)
                {
                    m_Shadow.gameObject.SetActive(true);
                }
                m_BombingInitiated = true;
                m_CurrentBombingPatternIndex++;
            }
            else
            {
                if (m_Shadow != null)
                {
                    m_Shadow.gameObject.SetActive(false);
                }
                TurnTrailsOff();
                // Trails turn back on once the controller sets the plane's next position, so they
                // do not draw a streak across the jump to the off-screen start.
                m_MovementController.OnNextPositionSet = new Action(TurnTrailsOn);
                m_CamerasController.Shake(JET_CAMERA_SHAKE_INTENSITY, m_CurrentCharge.m_ChargeDuration);
                m_CurrentChargePatternIndex++;
            }
        }

        private void TurnTrailsOn()
        {
            m_SpeedLines.ResetLines();
            m_SpeedLines.Show();
            for (int i = 0; i < m_PlaneTrailParticles.Count; i++)
            {
                m_PlaneTrailParticles[i].gameObject.SetActive(true);
                m_PlaneTrailParticles[i].Play();
            }
        }

        private void TurnTrailsOff()
        {
            m_SpeedLines.ResetLines();
            m_SpeedLines.Hide();
            for (int i = 0; i < m_PlaneTrailParticles.Count; i++)
            {
                m_PlaneTrailParticles[i].gameObject.SetActive(false);
                m_PlaneTrailParticles[i].Stop();
            }
        }

        /// <summary>
        /// Randomly picks a charge pattern allowed at the current difficulty, other than the one
        /// just used. If none qualifies, it falls back to any pattern, which may repeat or exceed
        /// the difficulty.
        /// </summary>
        private PlaneEntity.sChargePattern GetNextChargePattern()
        {
            List<sChargePattern> candidates = new List<sChargePattern>();
            for (int i = 0; i < m_ChargingPatterns.Count; i++)
            {
                if (m_CurrentDifficulty >= m_ChargingPatterns[i].Difficulty && m_ChargingPatterns[i].ID != m_CurrentChargePattern.ID)
                {
                    candidates.Add(m_ChargingPatterns[i]);
                }
            }
            if (candidates.Count > 0)
            {
                return candidates[m_Random.Range(0, candidates.Count)];
            }
            return m_ChargingPatterns[m_Random.Range(0, m_ChargingPatterns.Count)];
        }

        /// <summary>
        /// Bomb pattern counterpart of GetNextChargePattern, with the same filter and fallback.
        /// </summary>
        private PlaneEntity.sBombimgPattern GetNextBombPattern()
        {
            List<sBombimgPattern> candidates = new List<sBombimgPattern>();
            for (int i = 0; i < m_BombingPatterns.Count; i++)
            {
                if (m_CurrentDifficulty >= m_BombingPatterns[i].Difficulty && m_BombingPatterns[i].ID != m_CurrentBombingPattern.ID)
                {
                    candidates.Add(m_BombingPatterns[i]);
                }
            }
            if (candidates.Count > 0)
            {
                return candidates[m_Random.Range(0, candidates.Count)];
            }
            return m_BombingPatterns[m_Random.Range(0, m_BombingPatterns.Count)];
        }

        /// <summary>
        /// Fills m_CurrentChargeCalculated with start and end anchors in 0..1 viewport space. Aimed
        /// types draw a line from a starting anchor through the player's viewport position to the
        /// screen edge that line points toward.
        /// </summary>
        private void CalculateCharge(PlaneEntity.sCharge charge)
        {
            Vector3 playerViewport = CameraManager.Instance.MainCamera.WorldToViewportPoint(PlayerCar.transform.position);
            switch (charge.m_Type)
            {
                case eChargeType.NORMAL:
                    m_CurrentChargeCalculated[0] = charge.m_From;
                    m_CurrentChargeCalculated[1] = charge.m_To;
                    break;
                case eChargeType.AIMED_RANDOM:
                {
                    m_CurrentChargeCalculated[0] = GetRandomEdge();
                    Vector2 direction = new Vector2(playerViewport.x - m_CurrentChargeCalculated[0].x, playerViewport.y - m_CurrentChargeCalculated[0].y);
                    direction.Normalize();
                    Vector2[] edge = GetDirectionalEdge(direction);
                    m_CurrentChargeCalculated[1] = GetIntersect(m_CurrentChargeCalculated[0], playerViewport, edge[0], edge[1]);
                    break;
                }
                case eChargeType.AIMED_FROM:
                {
                    m_CurrentChargeCalculated[0] = charge.m_From;
                    Vector2 direction = new Vector2(playerViewport.x - m_CurrentChargeCalculated[0].x, playerViewport.y - m_CurrentChargeCalculated[0].y);
                    direction.Normalize();
                    Vector2[] edge = GetDirectionalEdge(direction);
                    m_CurrentChargeCalculated[1] = GetIntersect(m_CurrentChargeCalculated[0], playerViewport, edge[0], edge[1]);
                    break;
                }
                case eChargeType.AIMED_TO:
                {
                    // For AIMED_TO the line is traced from m_To through the player, and the ends
                    // are then swapped. The plane thus starts on the far edge, passes over the
                    // player and finishes at m_To.
                    m_CurrentChargeCalculated[0] = charge.m_To;
                    Vector2 direction = new Vector2(playerViewport.x - m_CurrentChargeCalculated[0].x, playerViewport.y - m_CurrentChargeCalculated[0].y);
                    direction.Normalize();
                    Vector2[] edge = GetDirectionalEdge(direction);
                    m_CurrentChargeCalculated[1] = GetIntersect(m_CurrentChargeCalculated[0], playerViewport, edge[0], edge[1]);
                    Vector2 swap = m_CurrentChargeCalculated[0];
                    m_CurrentChargeCalculated[0] = m_CurrentChargeCalculated[1];
                    m_CurrentChargeCalculated[1] = swap;
                    break;
                }
            }
        }

        /// <summary>
        /// Returns the screen edge, as two 0..1 corner points, that the direction mostly points
        /// toward. For example, (0.8, 0.6) gives the right edge from (1,0) to (1,1). Equal
        /// components fall to the top or bottom edge.
        /// </summary>
        private UnityEngine.Vector2[] GetDirectionalEdge(UnityEngine.Vector2 direction)
        {
            float absX = Mathf.Abs(direction.x);
            float absY = Mathf.Abs(direction.y);
            Vector2[] edge = new Vector2[2];
            if (absX > absY)
            {
                if (direction.x > 0f)
                {
                    edge[0] = Vector2.right;
                    edge[1] = Vector2.one;
                }
                else
                {
                    edge[0] = Vector2.zero;
                    edge[1] = Vector2.up;
                }
            }
            else if (direction.y > 0f)
            {
                edge[0] = Vector2.up;
                edge[1] = Vector2.one;
            }
            else
            {
                edge[0] = Vector2.zero;
                edge[1] = Vector2.right;
            }
            return edge;
        }

        /// <summary>
        /// Intersection of the two infinite lines through the given point pairs, using the
        /// determinant formula. For example, the line through (0,0.5) and (0.5,0.5) meets the right
        /// edge from (1,0) to (1,1) with denominator 0.5, giving (1, 0.5).
        /// </summary>
        private UnityEngine.Vector2 GetIntersect(UnityEngine.Vector2 line1ptA, UnityEngine.Vector2 line1ptB, UnityEngine.Vector2 line2ptA, UnityEngine.Vector2 line2ptB)
        {
            float x1 = line1ptA.x;
            float x2 = line1ptB.x;
            float x3 = line2ptA.x;
            float x4 = line2ptB.x;
            float y1 = line1ptA.y;
            float y2 = line1ptB.y;
            float y3 = line2ptA.y;
            float y4 = line2ptB.y;
            float denominator = (x1 - x2) * (y3 - y4) - (y1 - y2) * (x3 - x4);
            float x = ((x1 * y2 - y1 * x2) * (x3 - x4) - (x1 - x2) * (x3 * y4 - y3 * x4)) / denominator;
            float y = ((x1 * y2 - y1 * x2) * (y3 - y4) - (y1 - y2) * (x3 * y4 - y3 * x4)) / denominator;
            return new Vector2(x, y);
        }

        /// <summary>
        /// Picks each side with probability one quarter: above 0.75 is the top, above 0.5 the left,
        /// above 0.25 the bottom and the rest the right. The position along that side is random.
        /// </summary>
        private UnityEngine.Vector2 GetRandomEdge()
        {
            float side = m_Random.value;
            Vector2 edge = Vector2.zero;
            if (side > 0.75f)
            {
                edge = new Vector2(m_Random.value, 1f);
            }
            else if (side > 0.5f)
            {
                edge = new Vector2(0f, m_Random.value);
            }
            else if (side > 0.25f)
            {
                edge = new Vector2(m_Random.value, 0f);
            }
            else
            {
                edge = new Vector2(1f, m_Random.value);
            }
            return edge;
        }
    }
}
