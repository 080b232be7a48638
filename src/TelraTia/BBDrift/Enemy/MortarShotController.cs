/*
 * Runs a boss's attack cycle: a shot-interval timer, driven by UpdateShots, starts a barrage whose
 * type is drawn from a bag without repeats, with a difficulty drawn from weights. Mortar-type
 * barrages turn pattern or player targets into aiming strategies and pooled shots. Each finished
 * shot spawns a pooled crater, and the last one restarts the timer. Missile and laser barrages
 * fire through firing components and restart the timer themselves. Initialize must run first,
 * because it subscribes to the player's health, loads per-level config values and fills the pools.
 * StopAllShots and OnPlayerRevived pause and resume the cycle.
 */
using System;
using System.Collections.Generic;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Enemy.Aiming;
using TelraTia.BBDrift.GameModes;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.GameScene.Cameras;
using TelraTia.Patterns.Pooling.Generic;
using TelraTia.SeededRandom;
using UnityEngine;
using UnityEngine.Assertions;
using Random = TelraTia.SeededRandom.Random;

namespace TelraTia.BBDrift.Enemy
{
  /// <summary>
  /// Its random source comes through ISeed, so every draw here (shot types, difficulties, aim
  /// times, patterns, pickups) comes from the instance handed back for this object.
  /// </summary>
  public class MortarShotController : MonoBehaviour, ISeed
  {
    /// <summary>
    /// The bool asks listeners for the double-cannon animation. It is true only for the single lock
    /// sent at the start of a non-continuous mortar barrage.
    /// </summary>
    public delegate void OnShotLockedDelegate(bool useDoubleCanonAnimation = false);

    public enum eShotType
    {
      CAR_TARGET,
      SHOT_PATTERN,
      RANDOM_WANDER,
      MISSILES,
      CONTINUOUS_FIRE,
      LASER,
      PRACTICE,
    }

    [Serializable]
    public struct MortarPickupDrop
    {
      public Transform Target;
      public CarUtilities.ePickup Type;
    }

    [Serializable]
    public struct MortarShotPattern
    {
      public string ID;

      public int DifficultyLevel;

      public List<Transform> Targets;

      public List<MortarPickupDrop> Pickups;
    }

    [HeaderAttribute("Aiming Patterns")]
    [SerializeField]
    private List<MortarShotPattern> m_ShotPatterns = new List<MortarShotPattern>();

    [SerializeField]
    private Vector2 m_RandomWanderRange = DEFAULT_RANDOM_WANDER_RANGE;

    [SerializeField]
    private List<MortarShotPattern> m_ContinuousShotPatterns = new List<MortarShotPattern>();

    [SerializeField]
    private List<MortarShotPattern> m_RandomWanderPositions;

    [HeaderAttribute("Missiles")]
    [SerializeField]
    private FiringComponent m_MissileFiringComponentLeft;
    [SerializeField]
    private FiringComponent m_MissileFiringComponentRight;
    [SerializeField]
    private BaseFiringComponent.FiringData m_MissileFiringData;

    [HeaderAttribute("Laser")]
    [SerializeField]
    private FiringComponent m_LaserFiringComponent;
    [SerializeField]
    private BaseFiringComponent.FiringData m_LaserFiringData;

    private const string DEBUDGE_TAG = "MortarBoss";
    private const int NUM_ELIGIBLE_DIFFICULTIES = 3;
    private const int SHOT_POOL_SIZE = 5;
    private const int CRATER_POOL_SIZE = 5;
    private const float CAMERA_SHAKE_AMOUNT = 0.25f;
    private const float POST_LASER_DELAY = 2f;
    private const float PICKUP_DROP_SCREEN_OFFSET = 5f;

    /// <summary>
    /// Refills the shot-type bag once it is empty. PRACTICE is not in it and is only used while
    /// onboarding asks for a practice shot.
    /// </summary>
    private static readonly List<eShotType> TYPE_LIST = new List<eShotType>()
    {
      eShotType.CAR_TARGET,
      eShotType.SHOT_PATTERN,
      eShotType.RANDOM_WANDER,
      eShotType.CONTINUOUS_FIRE,
      eShotType.MISSILES,
      eShotType.LASER
    };

    private static readonly Vector2 DEFAULT_AIM_TIME_RANGE = new Vector2(1f, 3f);

    private static readonly Vector2 DEFAULT_SHOT_INTERVAL_RANGE = new Vector2(0.5f, 1f);

    private static readonly Vector2 DEFAULT_RANDOM_WANDER_RANGE = new Vector2(300f, 100f);

    private static readonly Vector2 DEFAULT_RANDOM_SPEED_RANGE = new Vector2(0.25f, 0.5f);

    private MortarShot m_ShotPrefab;

    private MortarCrater m_CraterPrefab;

    [HeaderAttribute("Mortar Shots")]
    [SerializeField]
    private Pool<MortarShot> m_ShotPool;
    private Transform m_ShotOrigin;
    [SerializeField]
    private Transform m_ShotAnchor;

    [HeaderAttribute("Craters")]
    [SerializeField]
    private Pool<MortarCrater> m_CraterPool;
    [SerializeField]
    private Transform m_CraterAnchor;

    private CamerasController m_CameraController;
    private bool m_PoolsFilled;
    private float m_AimSpeed;
    private Vector2 m_AimTimeRange = DEFAULT_AIM_TIME_RANGE;
    private Vector2 m_ShotIntervalRange = DEFAULT_SHOT_INTERVAL_RANGE;
    private MortarShotPattern m_SelectedPattern;

    private Vector2 m_RandomSpeedRange = DEFAULT_RANDOM_SPEED_RANGE;
    private MortarShotPattern m_SelectedRandomPositions;

    private MortarShotPattern m_SelectedContinuousPattern;
    private float m_ContinuousFiringAimTime;
    private int m_NumCarTargetShots;
    private MortarConfig m_MortarConfig;
    private MortarPatternConfig m_MortarPatternConfig;
    private PlayerCar m_PlayerCar;
    private Vector3 m_WorldPosition;
    /// <summary>
    /// Shots started by the current mortar barrage. A shot leaves the list when it completes, and
    /// the count reaching zero is what schedules the next barrage.
    /// </summary>
    private List<MortarShot> m_ActiveShots = new List<MortarShot>();
    private eShotType m_ShotType;
    private Random m_Random;
    private int m_BossDifficultyLevel = 1;
    /// <summary>
    /// Maps each difficulty level a shot may use to its weight. It is rebuilt by
    /// InitializeForDifficulty.
    /// </summary>
    private Dictionary<int, float> m_EligibleDifficultyWeights = new Dictionary<int, float>();
    /// <summary>
    /// Types left in the current bag. Each drawn type is removed, so every type in TYPE_LIST is
    /// used once before the bag refills.
    /// </summary>
    private List<eShotType> m_ShotTypeBag = new List<eShotType>();
    private int m_ShotDifficulty = 1;
    /// <summary>
    /// Scratch list rebuilt by SelectShotPatternsForShotDifficulty and then read by the pattern,
    /// wander and continuous target getters.
    /// </summary>
    private List<MortarShotPattern> m_PatternsForShotDifficulty = new List<MortarShotPattern>();
    /// <summary>
    /// Its m_OnDone is StartShotBarrage, so each expiry starts one barrage. It only advances inside
    /// UpdateShots.
    /// </summary>
    private BBDriftTimer m_ShotIntervalTimer = new BBDriftTimer(0f, true);
    /// <summary>
    /// Handles of pending delayed calls (staggered lock events and missiles), kept so StopAllShots
    /// can cancel them.
    /// </summary>
    private List<int> m_DelayCallIDs = new List<int>();

    private float m_MissileDamage;
    private float m_MissileSpeed;
    private float m_MissileDelay;
    private int m_NumMissiles;

    private float m_LaserDamage;
    private float m_LaserDuration;

    private bool m_IsInitialized;
    private OnShotLockedDelegate m_OnShotLocked;
    private float m_PickupsDropRate;
    private MortarOnboardingController m_OnboardingController;

    public eShotType CurrentShotType => m_ShotType;

    public MortarShot ShotPrefab
    {
      get => m_ShotPrefab;
      set => m_ShotPrefab = value;
    }

    public MortarCrater CraterPrefab
    {
      get => m_CraterPrefab;
      set => m_CraterPrefab = value;
    }

    public Transform ShotOrigin
    {
      set => m_ShotOrigin = value;
    }

    /// <summary>
    /// Clears the callback and removes the health subscription added in Initialize, so a depleted
    /// health event no longer reaches a destroyed controller.
    /// </summary>
    private void OnDestroy()
    {
      m_OnShotLocked = null;

      if (m_PlayerCar != null)
      {
        m_PlayerCar.Health.OnHealthDepleted -= StopAllShots;
      }
    }

    public void Initialize(PlayerCar playerCar, Random random, OnShotLockedDelegate onShotLocked, MortarOnboardingController onboardingController)
    {
      m_PlayerCar = playerCar;

      // Subscribe to health depleted to stop shooting if player is dead (on revive will resume)
      m_PlayerCar.Health.OnHealthDepleted += StopAllShots;

      // Difficulty level changes the available patterns, how long between shots, etc.
      m_BossDifficultyLevel = Mathf.Max(InGameServiceLocator.Instance.GetService<GameModeController>().DifficultyLevel, 1);

      // Seeding comes before InitializeForDifficulty and the timer start, because both draw from
      // m_Random.
      SeedRandom(random);
      m_OnShotLocked = onShotLocked;
      m_PickupsDropRate = BossDataManager.Instance.PickupsDropRate;
      m_CameraController = InGameServiceLocator.Instance.GetService<CamerasController>();

      // Runs before the timer starts so that m_ShotIntervalRange holds the config value for the
      // current level, not the default.
      InitializeForDifficulty();
      m_ShotIntervalTimer.m_OnDone = StartShotBarrage;
      m_ShotIntervalTimer.Start(m_Random.Range(m_ShotIntervalRange.x, m_ShotIntervalRange.y));

      // The first barrage can only fire through UpdateShots, so filling the pools after starting
      // the timer still comes before any shot is taken from them.
      FillPools();
      m_OnboardingController = onboardingController;
      m_IsInitialized = true;
    }

    /// <summary>
    /// Per-frame entry point. It moves the anchor, advances every active shot, then ticks the
    /// timer, which may start a new barrage in the same frame.
    /// </summary>
    public void UpdateShots()
    {
      FollowPlayer();
      UpdateActiveShots();
      m_ShotIntervalTimer.Update();
    }

    /// <summary>
    /// Pauses the attack cycle: it stops the timer, cancels pending delayed calls, and stops and
    /// returns every active shot to the pool. The timer is restarted by OnPlayerRevived.
    /// </summary>
    public void StopAllShots()
    {
      m_ShotIntervalTimer.Stop();

      // Each ID is copied into a local because SafeCancel takes it by ref. The list is cleared
      // afterwards in one step.
      for (int i = 0; i < m_DelayCallIDs.Count; i++)
      {
        int id = m_DelayCallIDs[i];
        DelayCallUtilities.SafeCancel(ref id);
      }

      m_DelayCallIDs.Clear();

      m_ActiveShots.ForEach(shot =>
      {
        shot.StopShot();
      });

      m_ShotPool.Release(m_ActiveShots);
      m_ActiveShots.Clear();
    }

    public void OnPlayerRevived()
    {
      // If revived before initialized, do not spawn shots
      if (m_IsInitialized)
      {
        // Clears craters still parented under the crater anchor, which are the ones handed out by
        // the pool, before the next barrage is scheduled.
        MortarCrater[] craters = m_CraterAnchor.GetComponentsInChildren<MortarCrater>();

        for (int i = 0; i < craters.Length; i++)
        {
          craters[i].Deactivate();
        }

        // Uses the same random interval as Initialize, so play resumes after a short pause, not at
        // once.
        m_ShotIntervalTimer.Start(m_Random.Range(m_ShotIntervalRange.x, m_ShotIntervalRange.y));
      }
    }

    /// <summary>
    /// MISSILES and LASER are the only types that return false. StartShotBarrage routes them to
    /// their own barrages.
    /// </summary>
    public static bool IsMortarType(eShotType shotType)
    {
      switch (shotType)
      {
        case eShotType.CAR_TARGET:
        case eShotType.SHOT_PATTERN:
        case eShotType.RANDOM_WANDER:
        case eShotType.CONTINUOUS_FIRE:
        case eShotType.PRACTICE:
          return true;
      }

      return false;
    }

    /// <summary>
    /// Adds to the boss level and recomputes every level-based value, including the eligible
    /// difficulty weights and the firing data.
    /// </summary>
    public void IncreaseDifficulty(int increment)
    {
      m_BossDifficultyLevel += increment;
      InitializeForDifficulty();
    }

    public void SetFiringLocations(Transform laserLocation, Transform leftMissileLocation, Transform rightMissileLocation)
    {
      m_LaserFiringComponent.SetFiringLocation(laserLocation);
      m_MissileFiringComponentLeft.SetFiringLocation(leftMissileLocation);
      m_MissileFiringComponentRight.SetFiringLocation(rightMissileLocation);
    }

    /// <summary>
    /// Reloads both configs on every call, then turns the boss level into eligible shot
    /// difficulties and per-level parameters.
    /// </summary>
    private void InitializeForDifficulty()
    {
      m_MortarConfig = ConfigLoader.Instance.MortarConfig;
      m_MortarPatternConfig = ConfigLoader.Instance.MortarPatternConfig;

      // Override the shot patterns inspector data with what is in the config. The string ID is required to connect between the two.
      LoadPatternConfig();

      // Figure out eligible difficulties (the difficulty level might exceed the table length)
      int numDifficulties = Mathf.Min(m_BossDifficultyLevel, m_MortarConfig.DifficultyWeights.Count);
      // Keeps a window of the newest levels. For example, with level 5 and three weights the
      // window starts at max(5 - 3 + 1, 1) = 3, so levels 3, 4 and 5 get weights[0..2]. With level
      // 2 and three weights it starts at 1, giving levels 1 and 2.
      int difficultyLevelStart = Mathf.Max(m_BossDifficultyLevel - numDifficulties + 1, 1);
      m_EligibleDifficultyWeights.Clear();

      for (int i = 0; i < numDifficulties; i++)
      {
        m_EligibleDifficultyWeights.Add(i + difficultyLevelStart, m_MortarConfig.DifficultyWeights[i]);
      }

      // Calc all the adjustable (by level) parameters
      int levelAimSpeed = Mathf.Min(m_BossDifficultyLevel, m_MortarConfig.AimSpeeds.Count) - 1;
      m_AimSpeed = m_MortarConfig.AimSpeeds[levelAimSpeed];

      int levelAimTimeRange = Mathf.Min(m_BossDifficultyLevel, m_MortarConfig.AimTimeRange.Count) - 1;
      m_AimTimeRange = m_MortarConfig.AimTimeRange[levelAimTimeRange];

      int levelNumTargetShots = Mathf.Min(m_BossDifficultyLevel, m_MortarConfig.NumCarTargetShots.Count) - 1;
      m_NumCarTargetShots = m_MortarConfig.NumCarTargetShots[levelNumTargetShots];

      int levelShotInterval = Mathf.Min(m_BossDifficultyLevel, m_MortarConfig.ShotIntervalRange.Count) - 1;
      m_ShotIntervalRange = m_MortarConfig.ShotIntervalRange[levelShotInterval];

      int levelRandomSpeedRange = Mathf.Min(m_BossDifficultyLevel, m_MortarConfig.RandomSpeedRange.Count) - 1;
      m_RandomSpeedRange = m_MortarConfig.RandomSpeedRange[levelRandomSpeedRange];

      int levelContinuousTime = Mathf.Min(m_BossDifficultyLevel, m_MortarConfig.ContinuousFireAimTimes.Count) - 1;
      m_ContinuousFiringAimTime = m_MortarConfig.ContinuousFireAimTimes[levelContinuousTime];

      int levelMissileDamage = Mathf.Min(m_BossDifficultyLevel, m_MortarConfig.MissileDamage.Count) - 1;
      m_MissileDamage = m_MortarConfig.MissileDamage[levelMissileDamage];

      int levelMissileSpeed = Mathf.Min(m_BossDifficultyLevel, m_MortarConfig.MissileSpeed.Count) - 1;
      // The player's vertical speed is added to the configured missile speed.
      m_MissileSpeed = m_MortarConfig.MissileSpeed[levelMissileSpeed] + m_PlayerCar.VerticalSpeed;

      int levelMissileDelay = Mathf.Min(m_BossDifficultyLevel, m_MortarConfig.MissileDelay.Count) - 1;
      m_MissileDelay = m_MortarConfig.MissileDelay[levelMissileDelay];

      int levelNumMissiles = Mathf.Min(m_BossDifficultyLevel, m_MortarConfig.NumMissiles.Count) - 1;
      m_NumMissiles = m_MortarConfig.NumMissiles[levelNumMissiles];

      // Damage is scaled by the global boss damage multiplier before the firing components are
      // re-initialized with the new data.
      m_MissileFiringData.Damage = m_MissileDamage * GlobalDifficultyScaler.Instance.BossDamageMultiplier;
      m_MissileFiringData.Speed = m_MissileSpeed;

      m_MissileFiringComponentLeft.Init(m_MissileFiringData);
      m_MissileFiringComponentRight.Init(m_MissileFiringData);

      int levelLaserDamage = Mathf.Min(m_BossDifficultyLevel, m_MortarConfig.LaserDamage.Count) - 1;
      m_LaserDamage = m_MortarConfig.LaserDamage[levelLaserDamage];

      int levelLaserDuration = Mathf.Min(m_BossDifficultyLevel, m_MortarConfig.LaserDuration.Count) - 1;
      m_LaserDuration = m_MortarConfig.LaserDuration[levelLaserDuration];

      m_LaserFiringData.Damage = m_LaserDamage * GlobalDifficultyScaler.Instance.BossDamageMultiplier;
      m_LaserFiringData.MaxLifetime = m_LaserDuration;

      m_LaserFiringComponent.Init(m_LaserFiringData);
    }

    // The server-side difficulty level config supersedes the local/inspector difficulty level config
    private void LoadPatternConfig()
    {
      // Only the DifficultyLevel of a matching entry is copied in. Targets and pickups always come
      // from the inspector. Patterns are structs, so each one is copied, changed and written back.
      List<MortarPatternConfig.MortarShotPattern> configPatterns = m_MortarPatternConfig.ActiveConfig.ShotPatterns;

      for (int i = 0; i < m_ShotPatterns.Count; i++)
      {
        MortarPatternConfig.MortarShotPattern configPattern = configPatterns.Find(x => x.ID == m_ShotPatterns[i].ID);

        if (configPattern.ID == m_ShotPatterns[i].ID)
        {
          MortarShotPattern tempPattern = m_ShotPatterns[i];
          tempPattern.DifficultyLevel = configPattern.DifficultyLevel;
          m_ShotPatterns[i] = tempPattern;
        }
      }

      m_RandomWanderRange = m_MortarPatternConfig.ActiveConfig.RandomWanderRange;
      List<MortarPatternConfig.MortarShotPattern> continuousConfigPatterns = m_MortarPatternConfig.ActiveConfig.ContinuousShotPatterns;

      for (int i = 0; i < m_ContinuousShotPatterns.Count; i++)
      {
        MortarPatternConfig.MortarShotPattern configPattern = continuousConfigPatterns.Find(x => x.ID == m_ContinuousShotPatterns[i].ID);

        if (configPattern.ID == m_ContinuousShotPatterns[i].ID)
        {
          MortarShotPattern tempPattern = m_ContinuousShotPatterns[i];
          tempPattern.DifficultyLevel = configPattern.DifficultyLevel;
          m_ContinuousShotPatterns[i] = tempPattern;
        }
      }
    }

    /// <summary>
    /// Pins the shot anchor to x = 0 and the player's y, keeping its own z. Pooled shots are
    /// children of the anchor, so they travel with the player.
    /// </summary>
    private void FollowPlayer()
    {
      m_WorldPosition.x = 0;
      m_WorldPosition.y = m_PlayerCar != null ? m_PlayerCar.transform.position.y : 0;
      m_WorldPosition.z = m_ShotAnchor.position.z;

      if (m_ShotAnchor != null)
      {
        m_ShotAnchor.position = m_WorldPosition;
      }
    }

    private void UpdateActiveShots()
    {
      if (m_ActiveShots.Count > 0)
      {
        for (int i = 0; i < m_ActiveShots.Count; i++)
        {
          m_ActiveShots[i].UpdateShot();
        }
      }
    }

    private void StartShotBarrage()
    {
      // When the bag is empty it is refilled, and the draw below then starts a new cycle.
      if (m_ShotTypeBag.Count == 0)
      {
        m_ShotTypeBag.AddRange(TYPE_LIST);
      }

      // SelectRandom avoids repeating the previous type when it is still in the bag. When one type
      // is left, it is returned whatever it is.
      m_ShotType = m_OnboardingController.DoPracticeShot ? eShotType.PRACTICE : SelectRandom(m_ShotTypeBag, m_ShotType);
      // Removing PRACTICE finds nothing, so practice shots leave the bag unchanged.
      m_ShotTypeBag.Remove(m_ShotType);

      // Changing to tutorial:
      // If shot type is practice it is a mortar type shot. The tutorial dialog will prompt the player to shoot with a mortar shot.
      SelectDifficultyForShot();

      // The difficulty was chosen just above, so the pattern getters reached from
      // MortarTypeBarrage filter by the new m_ShotDifficulty.
      if (IsMortarType(m_ShotType))
      {
        MortarTypeBarrage();
      }
      else if (m_ShotType == eShotType.MISSILES)
      {
        MissileBarrage();
      }
      else if (m_ShotType == eShotType.LASER)
      {
        LaserBarrage();
      }
    }

    /// <summary>
    /// Starts one pooled shot per aiming strategy and reports aim locks to the listener. Shots come
    /// back through OnShot.
    /// </summary>
    private void MortarTypeBarrage()
    {
      List<BaseAimingStrategy> aimingStrategies = GetAimingStrategies();
      m_ActiveShots.Clear();

      float aimLockTime = float.MaxValue;
      // Continuous types fire one after another: shot i waits i * m_ContinuousFiringAimTime. With
      // an aim time of 0.8 and three shots, they start at 0, 0.8 and 1.6 seconds. The other types
      // start all shots together, each with its own random aim time.
      bool isContinuous = m_ShotType == eShotType.CONTINUOUS_FIRE || m_ShotType == eShotType.CAR_TARGET || m_ShotType == eShotType.PRACTICE;

      // Simultaneous barrages send a single double-cannon lock here. Continuous ones send one lock
      // per shot below.
      if (!isContinuous)
      {
        OnShotLocked(useDouble: true);
      }

      for (int i = 0; i < aimingStrategies.Count; i++)
      {
        float aimTime = isContinuous ? m_ContinuousFiringAimTime : m_Random.Range(m_AimTimeRange.x, m_AimTimeRange.y);
        float startDelay = isContinuous ? (i * m_ContinuousFiringAimTime) : 0.0f;
        aimLockTime = Mathf.Min(aimTime, aimLockTime);

        MortarShot shot = m_ShotPool.Get();
        shot.StartShot(aimingStrategies[i], aimTime, m_ShotOrigin, startDelay, OnShot);
        m_ActiveShots.Add(shot);

        // The first continuous shot reports its lock at once. Later ones are reported by delayed
        // calls matching their start delay, and those calls are tracked so StopAllShots can cancel
        // them.
        if (isContinuous)
        {
          if (startDelay > 0.0f)
          {
            int id = DelayCall.BySeconds(startDelay, () => OnShotLocked(), string.Empty);
            m_DelayCallIDs.Add(id);
          }
          else
          {
            OnShotLocked();
          }
        }
      }
    }

    /// <summary>
    /// Builds one strategy per target, and the shot type picks the strategy class. When there are
    /// no targets, the list comes back empty and the barrage starts no shots.
    /// </summary>
    private List<BaseAimingStrategy> GetAimingStrategies()
    {
      List<BaseAimingStrategy> strategies = new List<BaseAimingStrategy>();
      List<Transform> targets = GetAimingTargets();

      if (targets != null)
      {
        for (int i = 0; i < targets.Count; i++)
        {
          switch (m_ShotType)
          {
            case eShotType.CAR_TARGET:
            case eShotType.PRACTICE:
              strategies.Add(new CarTargetAimingStrategy(targets[i], m_AimSpeed));
              break;
            case eShotType.SHOT_PATTERN:
              strategies.Add(new FixedTargetAimingStrategy(targets[i], m_AimSpeed));
              break;
            case eShotType.RANDOM_WANDER:
              // Each wander target gets its own speed on each axis from m_RandomSpeedRange and a
              // direction made from two m_Random.value draws.
              Vector2 aimSpeed = new Vector2(m_Random.Range(m_RandomSpeedRange.x, m_RandomSpeedRange.y),
                                             m_Random.Range(m_RandomSpeedRange.x, m_RandomSpeedRange.y));
              Vector2 aimDirection = new Vector2(m_Random.value, m_Random.value);
              strategies.Add(new RandomWanderAimingStrategy(targets[i], aimSpeed, m_RandomWanderRange, aimDirection));
              break;
            case eShotType.CONTINUOUS_FIRE:
              strategies.Add(new ContinuousTargetAimingStrategy(targets[i], m_AimSpeed));
              break;
          }
        }
      }

      return strategies;
    }

    /// <summary>
    /// Returns null for MISSILES and LASER, which GetAimingStrategies treats as no targets.
    /// </summary>
    private List<Transform> GetAimingTargets()
    {
      switch (m_ShotType)
      {
        case eShotType.CAR_TARGET:
          return GetCarTargets();
        case eShotType.SHOT_PATTERN:
          return GetPatternTargets();
        case eShotType.RANDOM_WANDER:
          return GetRandomTargets();
        case eShotType.CONTINUOUS_FIRE:
          return GetContinuousTargets();
        case eShotType.PRACTICE:
          return new List<Transform> { m_PlayerCar.transform };
      }

      return null;
    }

    /// <summary>
    /// Adds the player transform m_NumCarTargetShots times, so every shot of the barrage homes on
    /// the car.
    /// </summary>
    private List<Transform> GetCarTargets()
    {
      if (m_PlayerCar != null)
      {
        List<Transform> targets = new List<Transform>();

        for (int i = 0; i < m_NumCarTargetShots; i++)
        {
          targets.Add(m_PlayerCar.transform);
        }

        return targets;
      }

      return null;
    }

    /// <summary>
    /// Picks a pattern at the chosen difficulty, avoiding the previous one where possible, and also
    /// rolls its pickup drops.
    /// </summary>
    private List<Transform> GetPatternTargets()
    {
      List<Transform> targets = new List<Transform>();

      SelectShotPatternsForShotDifficulty(m_ShotPatterns);
      m_SelectedPattern = SelectRandom(m_PatternsForShotDifficulty, m_SelectedPattern);

      if (m_SelectedPattern.Targets != null)
      {
        // Leave out one random target of the pattern
        int randomIndex = m_Random.Range(0, m_SelectedPattern.Targets.Count);

        // One index is skipped, which leaves a gap to drive through. With four targets and
        // randomIndex 1, targets 0, 2 and 3 are used.
        for (int i = 0; i < m_SelectedPattern.Targets.Count; i++)
        {
          if (i != randomIndex)
          {
            targets.Add(m_SelectedPattern.Targets[i]);
          }
        }
      }

      // Each pickup entry of the chosen pattern gets its own drop roll in TrySpawnPickup.
      if (m_SelectedPattern.Pickups != null)
      {
        for (int i = 0; i < m_SelectedPattern.Pickups.Count; i++)
        {
          TrySpawnPickup(m_SelectedPattern.Pickups[i]);
        }
      }

      return targets;
    }

    /// <summary>
    /// The Targets list of the chosen entry is returned as is, not copied.
    /// </summary>
    private List<Transform> GetRandomTargets()
    {
      SelectShotPatternsForShotDifficulty(m_RandomWanderPositions);
      m_SelectedRandomPositions = SelectRandom(m_PatternsForShotDifficulty, m_SelectedRandomPositions);

      if (m_SelectedRandomPositions.Targets != null)
      {
        return m_SelectedRandomPositions.Targets;
      }

      return null;
    }

    private List<Transform> GetContinuousTargets()
    {
      SelectShotPatternsForShotDifficulty(m_ContinuousShotPatterns);
      m_SelectedContinuousPattern = SelectRandom(m_PatternsForShotDifficulty, m_SelectedContinuousPattern);

      if (m_SelectedContinuousPattern.Targets != null)
      {
        return m_SelectedContinuousPattern.Targets;
      }

      return null;
    }

    /// <summary>
    /// Forwards to the listener given in Initialize when one is set.
    /// </summary>
    private void OnShotLocked(bool useDouble = false)
    {
      if (m_OnShotLocked != null)
      {
        m_OnShotLocked.Invoke(useDouble);
      }
    }

    // Called when shot animation ends
    private void OnShot(MortarShot shot)
    {
      // During practice the onboarding controller takes the shot and is handed ShotComplete to
      // call when the tutorial step ends.
      if (m_ShotType == eShotType.PRACTICE)
      {
        m_OnboardingController.PracticeShotLocked(shot, ShotComplete);
      }
      else
      {
        ShotComplete(shot);
      }
    }

    // Called when mortar shot or tutorial shot gets through
    private void ShotComplete(MortarShot shot)
    {
      // The aim position is read before the shot is deactivated and released, because the crater
      // is placed there.
      Vector3 position = shot.AimPosition;

      shot.gameObject.SetActive(false);
      m_ShotPool.Release(shot);
      m_ActiveShots.Remove(shot);

      // Only the last shot of a barrage schedules the next one. Practice shots wait twice as long,
      // giving room for the tutorial.
      if (m_ActiveShots.Count == 0)
      {
        float nextShotDelay = m_Random.Range(m_ShotIntervalRange.x, m_ShotIntervalRange.y);

        if (m_ShotType == eShotType.PRACTICE)
        {
          nextShotDelay *= 2f;
        }

        m_ShotIntervalTimer.Start(nextShotDelay);
      }

      SpawnCrater(position);
    }

    /// <summary>
    /// The Vector3 aim position is narrowed to x and y here, and the crater keeps its own z.
    /// </summary>
    private void SpawnCrater(Vector2 position)
    {
      MortarCrater crater = m_CraterPool.Get();
      crater.transform.position = new Vector3(position.x,
                                              position.y,
                                              crater.transform.position.z);

      // A crater that lands on the player goes straight back to the pool, plays its explosion and
      // deals scaled damage. Otherwise it is activated and returns itself through OnCraterDespawn.
      if (crater.WillSpawnOnPlayer())
      {
        OnCraterDespawn(crater);
        crater.PlayExplosion();
        m_PlayerCar.Health.Hit(crater.AttributeData.DamageAmountOnCollision * GlobalDifficultyScaler.Instance.BossDamageMultiplier);
      }
      else
      {
        crater.Activate(OnCraterDespawn);
      }

      m_PlayerCar.ShakeCamera(CAMERA_SHAKE_AMOUNT);
    }

    private void OnCraterDespawn(MortarCrater crater)
    {
      m_CraterPool.Release(crater);
    }

    /// <summary>
    /// Draws one of the eligible difficulty levels, using the weights built in
    /// InitializeForDifficulty.
    /// </summary>
    private void SelectDifficultyForShot()
    {
      m_ShotDifficulty = WeightedSelection.Select(m_Random, m_EligibleDifficultyWeights);
    }

    /// <summary>
    /// Works on a copy so the source list is never changed. Exact-difficulty matches are collected
    /// walking backwards, so they end up in reverse list order.
    /// </summary>
    private void SelectShotPatternsForShotDifficulty(List<MortarShotPattern> patterns)
    {
      m_PatternsForShotDifficulty.Clear();
      List<MortarShotPattern> copy = new List<MortarShotPattern>();
      copy.AddRange(patterns);

      // Find all patterns that match the difficulty level
      for (int i = copy.Count - 1; i >= 0; i--)
      {
        if (copy[i].DifficultyLevel == m_ShotDifficulty)
        {
          m_PatternsForShotDifficulty.Add(copy[i]);
          copy.RemoveAt(i);
        }
      }

      // If we find less than a 'min number of patterns', sort the rest of the patterns with higher difficulty to lower and fill the m_PatternsForShotDifficulty
      if (m_PatternsForShotDifficulty.Count < m_MortarConfig.MinShotPatterns)
      {
        // Tops up with easier patterns, hardest first. For example, with MinShotPatterns 3,
        // difficulty 2 and levels [1, 2, 3, 1], one exact match leaves [1, 3, 1]. Dropping the
        // level 3 gives [1, 1], and min(2, 3 - 1) = 2 of them are added.
        copy.RemoveAll(pattern => pattern.DifficultyLevel > m_ShotDifficulty);
        copy.Sort(SortPatternsDifficultyDescending);
        int remaining = Mathf.Min(copy.Count, m_MortarConfig.MinShotPatterns - m_PatternsForShotDifficulty.Count);

        for (int i = 0; i < remaining; i++)
        {
          m_PatternsForShotDifficulty.Add(copy[i]);
        }
      }
    }

    /// <summary>
    /// Missile i fires after i * m_MissileDelay seconds, alternating sides, starting with the left
    /// one.
    /// </summary>
    private void MissileBarrage()
    {
      for (int i = 0; i < m_NumMissiles; i++)
      {
        bool fireLeft = i % 2 == 0;

        int id = DelayCall.BySeconds(m_MissileDelay * i, () => FireMissile(fireLeft), string.Empty);
        m_DelayCallIDs.Add(id);
      }

      // The next barrage is scheduled a fixed 3 seconds out, counted from the start of this one.
      m_ShotIntervalTimer.Start(3);
    }

    /// <summary>
    /// The next barrage waits for the laser's lifetime plus POST_LASER_DELAY.
    /// </summary>
    private void LaserBarrage()
    {
      m_LaserFiringComponent.ForceFire();
      m_ShotIntervalTimer.Start(m_LaserFiringData.MaxLifetime + POST_LASER_DELAY);
    }

    /// <summary>
    /// Each missile also sends a single-cannon lock event.
    /// </summary>
    private void FireMissile(bool fireLeft)
    {
      if (fireLeft)
      {
        m_MissileFiringComponentLeft.ForceFire();
      }
      else
      {
        m_MissileFiringComponentRight.ForceFire();
      }

      OnShotLocked();
    }

    /// <summary>
    /// Comparison for List.Sort that puts higher DifficultyLevel first.
    /// </summary>
    private int SortPatternsDifficultyDescending(MortarShotPattern first, MortarShotPattern second)
    {
      return second.DifficultyLevel - first.DifficultyLevel;
    }

    /// <summary>
    /// Draws an index uniformly, and if it hits the previous item it moves one place forward,
    /// wrapping around. With three items and the previous one at index 2, a roll of 2 becomes 0. A
    /// one-item list always returns that item.
    /// </summary>
    private T SelectRandom<T>(List<T> list, T previouslySelected)
    {
      int index = list.IndexOf(previouslySelected);
      int selectedIndex = m_Random.Range(0, list.Count);

      if (selectedIndex == index)
      {
        selectedIndex = ++selectedIndex % list.Count;
      }

      return list[selectedIndex];
    }

    /// <summary>
    /// Shot pool instances are made inactive under the shot anchor. Crater pool instances are
    /// re-parented on get and release by the two callbacks passed here.
    /// </summary>
    private void FillPools()
    {
      if (!m_PoolsFilled)
      {
        m_ShotPool = new Pool<MortarShot>(InstantiateMortarShot, null, null, null);
        m_ShotPool.Fill(SHOT_POOL_SIZE);
        m_CraterPool = new Pool<MortarCrater>(InstantiateMortarCrater, null, OnGetMortarCrater, ReleaseMortarCrater);
        m_CraterPool.Fill(CRATER_POOL_SIZE);
      }
    }

    private MortarShot InstantiateMortarShot()
    {
      if (m_ShotPrefab != null)
      {
        MortarShot shotIns = Instantiate(m_ShotPrefab);
        // Parented at the anchor's local origin, so a new shot starts from the anchor that
        // FollowPlayer keeps on the player.
        shotIns.transform.parent = m_ShotAnchor;
        shotIns.transform.localPosition = Vector3.zero;
        shotIns.gameObject.SetActive(false);

        return shotIns;
      }

      return null;
    }

    private MortarCrater InstantiateMortarCrater()
    {
      if (m_CraterPrefab != null)
      {
        MortarCrater crater = Instantiate(m_CraterPrefab);
        crater.Initialize(m_CraterPrefab.Colorizer, null);

        return crater;
      }

      return null;
    }

    /// <summary>
    /// Craters in use sit under m_CraterAnchor, which is what OnPlayerRevived scans to clear them.
    /// </summary>
    private void OnGetMortarCrater(MortarCrater crater)
    {
      crater.transform.parent = m_CraterAnchor;
    }

    /// <summary>
    /// Deactivates the crater and moves it back under this controller.
    /// </summary>
    private void ReleaseMortarCrater(MortarCrater crater)
    {
      crater.Deactivate();
      crater.transform.parent = transform;
    }

    /// <summary>
    /// Spawns only when the type is not NONE, the pickup is unlocked and a random roll falls below
    /// the drop rate.
    /// </summary>
    private void TrySpawnPickup(MortarPickupDrop drop)
    {
      if (drop.Type != CarUtilities.ePickup.NONE && BoostDataManager.Instance.IsPickupUnlocked(drop.Type) && m_Random.value < m_PickupsDropRate)
      {
        Pickup pickup = InGameServiceLocator.Instance.GetService<RoadObjectPool>().GetPickup(CarUtilities.GetPickupPath(drop.Type));
        pickup.Initialize(null, null);

        Vector3 position = drop.Target.position;
        position.z = -15f;
        // The drop keeps the target's x, uses z = -15, and uses as its y the camera's screen-edge
        // z value plus PICKUP_DROP_SCREEN_OFFSET.
        position.y = m_CameraController.GetScreenEdges().z + PICKUP_DROP_SCREEN_OFFSET;
        pickup.transform.position = position;
        PickupController pickupController = InGameServiceLocator.Instance.GetService<PickupController>();
        pickup.transform.parent = pickupController.transform;
        // The pickup is parented to the pickup controller and listed among its pickups that belong
        // to no segment.
        pickupController.NotInSegmentPickups.Add(pickup);
      }
    }

    /// <summary>
    /// Keeps the random instance the given source returns for this object.
    /// </summary>
    public void SeedRandom(Random random)
    {
      m_Random = random.GetRandomInstance(this);
    }

    /// <summary>
    /// Returns 0, so no extra offset is applied to this object's seed.
    /// </summary>
    public int GetSeedOffset()
    {
      return 0;
    }
  }
}
