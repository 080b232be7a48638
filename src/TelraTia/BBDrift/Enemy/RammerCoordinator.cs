/*
 * Places enemy rammer cars on anchor points, plays a timeline intro once the player car passes a
 * trigger height, and then runs the rammers' attack cycle around the player. InitializeUnits picks
 * car prefabs from the segment's loaded resources, takes cars from the pool, splits a health
 * budget among them and binds each car's Animator to the timeline track named after its anchor.
 * The physics update advances the timeline by hand and, once triggered, updates rammer states
 * before it sets their target positions. Update moves units whose intro has finished out of the
 * pending list, unbinds them and passes them to the completion callback; AddActiveUnits then takes
 * them over. During first-time onboarding with exactly two active rammers, it slows time, loops a
 * swipe hint and restricts player movement until the player dodges or hits.
 */
using TelraTia;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.ExecutionOrder;
using TelraTia.BBDrift.FTUX;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.GameScene.Cameras;
using TelraTia.BBDrift.GameModes;
using TelraTia.BBDrift.Hints;
using TelraTia.BBDrift.Score;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

namespace TelraTia.BBDrift.Enemy
{
  /// <summary>
  /// <para>
  /// Rammers Chase are split into three sections what makes them move:
  /// Head the coordinator, Intro Spawning or final intro animation
  /// and Positioning Logic and Behaviours
  ///
  /// The coordinator is static throughout the chase segment.
  /// It has its animation director, and will play it when player get close enough.
  /// It will spawn the rammers and assign them to positions.
  /// It will also activate each rammer when their intro animation is ready,
  /// then play with their states.
  /// 
  /// The rammers have state machine and logic that makes them move during the chase section:
  /// - Queue to attack
  /// - Attack
  /// - Return to formation
  /// </para>
  /// </summary>
  public class RammerCoordinator : GameEntity, IPhysicsUpdate
  {
    public enum eRammerType
    {
      BREAKDOWN,
      DEADEND,
      GROUNDHOG,
      OFFROAD,
      ROADTRAP,
      RUCKUS
    }

    public enum eChaseState
    {
      HITTING,
      DODGING,
    }

    /// <summary>
    /// Maps unformatted prefab paths to rammer types. InitializeUnits looks up formatted resource
    /// paths here so it can prefer cars whose type is not yet in the seen list.
    /// </summary>
    public readonly Dictionary<string, eRammerType> PATH_TO_RAMMER_TYPE = new Dictionary<string, eRammerType>()
    {
      { "Prefabs/EnemyCars/RammerOffroad", eRammerType.OFFROAD },
      { "Prefabs/EnemyCars/RammerBreakdown", eRammerType.BREAKDOWN },
      { "Prefabs/EnemyCars/RammerGroundhog", eRammerType.GROUNDHOG },
      { "Prefabs/EnemyCars/RammerRoadtrap", eRammerType.ROADTRAP },
      { "Prefabs/EnemyCars/RammerRuckus", eRammerType.RUCKUS },
      { "Prefabs/EnemyCars/RammerDeadEnd", eRammerType.DEADEND }
    };

    /// <summary>
    /// Smallest per-frame change in BehindPlayerDistance that still counts as movement in
    /// CheckRammerStuck.
    /// </summary>
    protected static readonly float DOUBLE_EPSILON = Mathf.Epsilon * 2f;
    protected const float NEAR_TARGET_Y_DISTANCE = 0.2f;
    protected const float ONBOARDING_TIME_SCALE = 0.02f;
    protected const float SLOW_DOWN_LERP_TIME = 0.15f;
    protected const float SPEED_UP_LERP_TIME = 0.5f;
    protected const float BEHIND_COLLIDER_MARGIN = 0.75f;
    /// <summary>
    /// Horizontal length of the hand swipe, in GUI camera world units, added along the hint
    /// direction.
    /// </summary>
    protected const float HAND_SWIPE_HINT_DISTANCE = 200f;
    protected const float HAND_SWIPE_LOOP_INTERVAL = 0.5f;

    [SerializeField]
    protected PlayableDirector m_Director = null;

    [SerializeField]
    protected Transform[] m_UnitAnchors = null;

    [SerializeField]
    protected float m_AnimatedForCarSpeed = 15f; // We intro animate based on car moving at this speed

    [SerializeField]
    protected HandHint m_HandHint = null;

    protected List<EnemyRammer> m_PendingUnits = new List<EnemyRammer>();
    protected List<EnemyRammer> m_ActiveUnits = new List<EnemyRammer>();
    protected List<EnemyRammer> m_DeadUnits = new List<EnemyRammer>();

    protected bool m_IsMasterCoordinator = false;
    protected bool m_HasTriggered = false;
    /// <summary>
    /// Extra Y distance the player must travel past this object before the intro triggers. It is
    /// set from AttackerDistanceToPlayerY when spawning is offset.
    /// </summary>
    protected float m_TriggerOffset = 0f;
    /// <summary>
    /// Paces attacks in QueueAttackers. It restarts with AttackInterval whenever the closest queued
    /// rammer is within the attack threshold.
    /// </summary>
    protected BBDriftTimer m_AttackIntervalTimer = new BBDriftTimer(0, true);
    protected EnemyConfig m_Config = null;
    /// <summary>
    /// Receives the units that finished their intro. The receiver is expected to hand them to a
    /// coordinator's AddActiveUnits.
    /// </summary>
    protected Action<List<EnemyRammer>> m_OnUnitsCompletedIntro = null;

    /// <summary>
    /// Rate at which the timeline advances per second of delta time, so the intro matches the
    /// player's actual speed.
    /// </summary>
    protected float m_IntroAnimationSpeed = 1f;
    protected bool m_IsOnboarding = false;
    /// <summary>
    /// While true, each onboarding hint update re-applies the restricted movement zone through
    /// SetRestrictedViewport.
    /// </summary>
    protected bool m_RestrictMovement = false;

    protected BBDriftTimer m_HoldHintTimer = new BBDriftTimer(1f, false);
    protected float m_HintDirection = 0f;
    protected bool m_LoopHint = false;
    /// <summary>
    /// Only UpdateOnboardingHints changes this, so outside onboarding it stays DODGING.
    /// </summary>
    protected eChaseState m_CurrentRammerState = eChaseState.DODGING;

    protected PauseController m_PauseController;
    protected CamerasController m_CameraController;
    protected PhysicsUpdateController m_PhysicsUpdater;
    protected bool m_PhysicsRegistered = false;

    public int TotalActiveUnits { get { return m_ActiveUnits.Count; } }
    /// <summary>
    /// Sums the Health of every active unit, so it is 0 when no unit is active.
    /// </summary>
    public int TotalActiveHealth
    {
      get
      {
        int result = 0;
        for (int i = 0; i < m_ActiveUnits.Count; ++i) {
          result += m_ActiveUnits[i].Health;
        }
        return result;
      }
    }

    /// <summary>
    /// A non-master coordinator that holds no pending or active units reports false and so unloads
    /// with its segment. Every other case defers to the base value.
    /// </summary>
    public override bool DoNoUnloadWithSegment {
      get {
        // Clear idle rammers if they don't have a master controller
        if (!m_IsMasterCoordinator && m_PendingUnits.Count == 0 && m_ActiveUnits.Count == 0) {
          return false;
        }
        return base.DoNoUnloadWithSegment;
      }
    }

    public Action OnAttackStart { get; set; }
    public List<EnemyRammer> CurrentActiveUnits { get { return m_ActiveUnits; } }
    public List<EnemyRammer> CurrentPendingUnits { get { return m_PendingUnits; } }
    public List<EnemyRammer> CurrentDeadUnits { get { return m_DeadUnits; } }
    public eChaseState CurrentRammerState { get { return m_CurrentRammerState; } }
    public float TimeSpentWithoutRamming { get; set; }

    protected MinMaxFloat RoadLimits
    {
      get
      {
        return PlayerCar.MovementController.GetHorizontalLimits();
      }
    }

    /// <summary>
    /// Half the width of one formation slot plus a small margin. For example, limits -3..3 with 3
    /// active units give 6 / 6 + 0.01 = 1.01. The divisor is zero when no unit is active.
    /// </summary>
    protected float AttackThresholdX
    {
      get
      {
        return (RoadLimits.Max - RoadLimits.Min) / (m_ActiveUnits.Count * 2) + 0.01f;
      }
    }

    #region Unity Setup
    protected override void Awake()
    {
      base.Awake();

      // The director is advanced manually from the physics update.
      m_Director.timeUpdateMode = DirectorUpdateMode.Manual;

      InGameServiceLocator services = InGameServiceLocator.Instance;
      m_PauseController = services.GetService<PauseController>();
      m_CameraController = services.GetService<CamerasController>();
      m_PhysicsUpdater = services.GetService<PhysicsUpdateController>();
    }

    protected override void OnDestroy()
    {
      base.OnDestroy();
      // Unregisters only when InternalInit registered this object, which avoids a second
      // unregister after OnRemoved.
      if (m_PhysicsUpdater != null && m_PhysicsRegistered) {
        m_PhysicsUpdater.UnregisterBehaviour(this);
      }
    }
    #endregion

    public override void OnRemoved()
    {
      base.OnRemoved();
      m_DeadUnits.Clear();
      // Clearing the flag lets InternalInit register again if the object is reused.
      if (m_PhysicsRegistered) {
        m_PhysicsUpdater.UnregisterBehaviour(this);
        m_PhysicsRegistered = false;
      }
    }

    protected void Update()
    {
      // Both timers are ticked every frame, even before the trigger.
      m_AttackIntervalTimer.Update();
      m_HoldHintTimer.Update();

      if (m_HasTriggered && m_PendingUnits.Count > 0) {

        // Find activated ones
        List<EnemyRammer> completedIntroUnits = m_PendingUnits.FindAll(x => x.HasCompletedIntro);

        if (completedIntroUnits.Count > 0) {

          // Unbind visuals so next coordinator can use the visuals if it needs.
          foreach (PlayableBinding binding in m_Director.playableAsset.outputs) {
            // The match uses FollowTarget, which still points at the anchor here. That is why the
            // unbinding has to happen before the loop below sets FollowTarget to null.
            if (completedIntroUnits.Exists(x => x.FollowTarget.name.CompareTo(binding.streamName) == 0)) {
              m_Director.SetGenericBinding(binding.sourceObject, null);
            }
          }

          for (int i = 0; i < completedIntroUnits.Count; ++i)
          {
            // By this we unlink their anchor positions from timeline after they have been activated.
            completedIntroUnits[i].FollowTarget = null;
            m_PendingUnits.Remove(completedIntroUnits[i]); // Remove from pending
          }

          // The callback gets only this frame's newly finished units, and they are already removed
          // from the pending list.
          if (m_OnUnitsCompletedIntro != null) {
            m_OnUnitsCompletedIntro(completedIntroUnits);
          }
        }
      }
    }

    #region Physics Update
    /// <summary>
    /// Runs the timeline in step with physics. Before the trigger it only checks whether the player
    /// car has climbed past this object's Y plus the trigger offset.
    /// </summary>
    public void OnPhysicsUpdate() 
    {
      if (!m_IsInitialized) {
        return;
      }

      if (m_HasTriggered) {
        // The director is in manual mode, so time is advanced and evaluated here. Anchors, and the
        // cars bound to them, move only when this runs.
        m_Director.time += m_IntroAnimationSpeed * Time.deltaTime;
        m_Director.Evaluate();
        // States are updated before targets, so positions are worked out from this frame's states.
        UpdateRammerStates();
        SetRammerTargets();

        if (m_IsOnboarding) {
          UpdateOnboardingHints();
        }
      }
      else if (PlayerCar.transform.position.y > transform.position.y + m_TriggerOffset) {
        OnTriggered();
      }
    }
    #endregion

    #region API
    /// <summary>
    /// Spawns up to targetCount cars as pending units, and their intro starts only after the
    /// trigger. Unit counts are clamped to the number of anchors. Each prefab path is used at most
    /// once, and paths of unseen rammer types are drawn first. Returns the live pending list, not a
    /// copy.
    /// </summary>
    public List<EnemyRammer> InitializeUnits(int minUnits, int maxUnits, int totalHealth, Action<List<EnemyRammer>> onUnitsCompletedIntro, bool isMasterController, bool offsetSpawn, List<eRammerType> seenRammers,
                                             GameModeChaseState ChaseMode) {
      m_IsOnboarding = !FTUXManager.Instance.RammerFTUXDone;
      m_OnUnitsCompletedIntro = onUnitsCompletedIntro;
      m_IsMasterCoordinator = isMasterController;
      m_Config = ConfigLoader.Instance.EnemyConfig;

      minUnits = Mathf.Min(minUnits, m_UnitAnchors.Length);
      maxUnits = Mathf.Min(maxUnits, m_UnitAnchors.Length);
      // The upper bound gets +1 so that maxUnits itself can be drawn.
      int targetCount = m_Random.Range(minUnits, maxUnits + 1);

      List<string> cars = new List<string>();
      List<string> seenCars = new List<string>();

      for (int i = 0; i < m_ExtraResourcesToLoad.Count; ++i) // Loaded resources for the segment
      {
        string path = LoadingManager.FormatPath(m_ExtraResourcesToLoad[i].path);

        // Only segment resources under the enemy car prefab folder are candidate rammers. The
        // formatted path is kept as the pool id.
        if (m_ExtraResourcesToLoad[i].path.Contains("Prefabs/EnemyCars")) {
          cars.Add(path);

          if (PATH_TO_RAMMER_TYPE.ContainsKey(path) && !seenRammers.Contains(PATH_TO_RAMMER_TYPE[path])) {
            seenCars.Add(path);
          }
        }
      }

      m_TriggerOffset = offsetSpawn ? m_Config.AttackerDistanceToPlayerY : 0f;

      // Always start with the first animation frame
      m_Director.time = 0;
      m_Director.Evaluate();

      for (int i = 0; i < m_UnitAnchors.Length && i < targetCount; ++i) {
        string objectPoolId = null;
        if (seenCars.Count > 0) {
          objectPoolId = seenCars[m_Random.Range(0, seenCars.Count)];
          seenCars.Remove(objectPoolId);
        }
        else {
          objectPoolId = cars[m_Random.Range(0, cars.Count)];
        }

        // Removing the chosen path from both lists means no model appears twice in one chase.
        cars.Remove(objectPoolId);

        EnemyRammer unit = RoadObjectPool.GetEnemyCar(objectPoolId);
        unit.ObjectPoolID = objectPoolId;
        // The car shares the anchor's parent and copies its local pose, so it starts exactly where
        // the timeline puts the anchor.
        unit.transform.parent = m_UnitAnchors[i].parent;
        unit.transform.localPosition = m_UnitAnchors[i].localPosition;
        unit.transform.localEulerAngles = m_UnitAnchors[i].localEulerAngles;
        unit.FollowTarget = m_UnitAnchors[i];

        // Caps each unit's share of the remaining budget. For example, total 10 over 3 units gives
        // ceil(10 / 3) = 4, then min with MaxHealthPerUnit. After a roll of 3, the next unit gets
        // ceil(7 / 2) = 4.
        int maxHealthPerUnit = Mathf.Min(m_Config.MaxHealthPerUnit, Mathf.CeilToInt((float)totalHealth / (targetCount - i)));
        int unitHealth = m_Random.Range(1, maxHealthPerUnit + 1);
        unit.Initialize(unitHealth, PlayerCar, m_Config, m_Random);
        m_PendingUnits.Add(unit);

        // Bind car to director slots
        string anchorName = m_UnitAnchors[i].name;
        Animator animator = unit.GetComponent<Animator>();

        // Binds the car's Animator to the timeline track whose stream name equals the anchor name.
        // The timeline tracks must therefore be named after the anchors.
        foreach (PlayableBinding binding in m_Director.playableAsset.outputs) {
          if (anchorName.CompareTo(binding.streamName) == 0) {
            m_Director.SetGenericBinding(binding.sourceObject, animator);
          }
        }

        // Less available rammers than targetCount, since we promised not to use the same model twice, we skip the rest
        if (cars.Count == 0) {
          totalHealth = 0;  // Let the casters know we haven't spent all our health
          ChaseMode.StopRammerSpawning();
          break;
        }

        totalHealth -= unitHealth;
      }

      m_HasTriggered = false; // Wait until EnemyHandler loads the resources

      // Resets the timeline so the intro plays from the start once the trigger fires.
      m_Director.time = 0;
      m_Director.Evaluate();
      return m_PendingUnits;
    }

    /// <summary>
    /// Takes over units that finished their intro, possibly from another coordinator. It enables
    /// their colliders, queues them to attack, re-parents them here and records this as their
    /// master.
    /// </summary>
    public void AddActiveUnits(List<EnemyRammer> completedIntroUnits)
    {
      for (int i = 0; i < completedIntroUnits.Count; ++i) {
        completedIntroUnits[i].Collider().enabled = true;
        completedIntroUnits[i].ChangeState(EnemyRammer.eAttackState.NEXT_TO_ATTACK, -1f, -1f);
        completedIntroUnits[i].transform.parent = transform;
        completedIntroUnits[i].MasterCoordinator = this;
        m_ActiveUnits.Add(completedIntroUnits[i]);
      }
    }

    /// <summary>
    /// Deactivates each active unit, returns it to its pool by the stored id and drops a soft
    /// currency pickup where it stood, then empties the list.
    /// </summary>
    public void ClearAllActiveUnits() {

      for (int i = 0; i < m_ActiveUnits.Count; ++i) {
        m_ActiveUnits[i].gameObject.SetActive(false);
        RoadObjectPool.ReleaseEnemyCar(m_ActiveUnits[i].ObjectPoolID, m_ActiveUnits[i]);
        SpawnPickup(CarUtilities.ePickup.SOFT_CURRENCY_PICKUP, m_ActiveUnits[i].transform.position);
      }

      m_ActiveUnits.Clear();
    }

    public void OnUnitAttackComplete(EnemyRammer unit)
    {
      // Reset if hit building before car, but make sure we keep the intro onboarding
      if (m_IsOnboarding) {
        ResetOnboarding();
      }
    }

    public void OnUnitHit(EnemyRammer unit)
    {
      DispatchScoreEvent(ScoreController.eScoreType.RAMMER_HIT, unit.transform.position);
    }

    /// <summary>
    /// Only records the unit as dead. It leaves the active list later, in CheckForDeath, once its
    /// state reads DEAD.
    /// </summary>
    public void OnUnitDeath(EnemyRammer unit, bool addScore = true)
    {
      if (addScore) {
        DispatchScoreEvent(ScoreController.eScoreType.RAMMER_DESTROY, unit.transform.position);
      }

      if (m_IsOnboarding)
      {
        ResetOnboarding();
      }

      m_DeadUnits.Add(unit);
    }

    /// <summary>
    /// Registers for physics updates only once, guarded by the flag that OnRemoved and OnDestroy
    /// also use.
    /// </summary>
    protected override void InternalInit()
    {
      base.InternalInit();
      if (!m_PhysicsRegistered) {
        m_PhysicsUpdater.RegisterBehaviour(this);
        m_PhysicsRegistered = true;
      }
    }
    #endregion

    /// <summary>
    /// Scales the timeline to the player's speed. For example, a vertical speed of 30 with the
    /// default 15 plays the intro at 2x.
    /// </summary>
    protected void OnTriggered()
    {
      m_IntroAnimationSpeed = PlayerCar.VerticalSpeed / m_AnimatedForCarSpeed;
      m_HasTriggered = true;
    }

    #region Rammer Behaviours
    /**
     * RammerControllers are in charge of Rammers attacking behaviours.
     * The RammerController on the hierarchy end has the responsibility to manage these.
     **/
    protected void UpdateRammerStates()
    {
      // Order matters: dead units go first so counts and slots exclude them, then finished returns
      // and attacks are settled before new attackers are chosen.
      if (m_ActiveUnits.Count == 0) return;

      CheckForDeath();
      SendReturnersToFormation();
      ReturnAttackers();
      QueueAttackers();
    }

    /// <summary>
    /// Sorting by X makes each unit's index in the active list its left-to-right formation slot,
    /// which GetTargetXPosition relies on.
    /// </summary>
    protected void SetRammerTargets()
    {
      if (m_ActiveUnits.Count == 0) return;

      m_ActiveUnits.Sort(SortByXPosition);

      SetFormationPositions();
      SetAttackersPositions();
      SetWarningTargets();
    }

    /// <summary>
    /// Drives the onboarding while exactly two rammers are active. A rammer that is warning or
    /// attacking slows time and loops a dodge hint when the player overlaps it in X. A rammer in
    /// its attack-end delay waits for the player to steer toward it before time resumes.
    /// </summary>
    protected void UpdateOnboardingHints()
    {
      if (m_HandHint == null) {
        return;
      }

      // Any other count ends the onboarding effects: time is restored and player input goes back
      // to being scaled by time.
      if (m_ActiveUnits.Count != 2) // Enable hints only if it's the start of the chase segment
      {
        if (!TimeScaler.Instance.IsNormalSpeed) {
          ResumeTime();
        }
        m_RestrictMovement = false;
        PlayerCar.MovementController.IgnoreTimeScale = false;
        return;
      }

      EnemyRammer targetAttacker = m_ActiveUnits.Find(x => x.State == EnemyRammer.eAttackState.WARNING || x.State == EnemyRammer.eAttackState.ATTACKING);
      EnemyRammer targetHitter = m_ActiveUnits.Find(x => x.State == EnemyRammer.eAttackState.ATTACK_END_DELAY);
      Bounds playerBounds = PlayerCar.Collider.bounds;

      // Player dodge
      if (targetAttacker != null) {
        m_CurrentRammerState = eChaseState.DODGING;
        Bounds ammerBounds = targetAttacker.Collider().bounds;
        // The X ranges overlap once both sides are widened by the margin, meaning the player is in
        // the attacker's lane.
        bool isBehindAttacker = ammerBounds.min.x <= playerBounds.max.x + BEHIND_COLLIDER_MARGIN
                             && ammerBounds.max.x >= playerBounds.min.x - BEHIND_COLLIDER_MARGIN;
        if (isBehindAttacker && TimeScaler.Instance.IsNormalSpeed && !TimeScaler.Instance.IsLerping) {
          // The lerp lasts at most half the time before the rammer reaches the player. For
          // example, a distance of 6 at speed 30 gives 0.2 s, so min(0.1, 0.15) = 0.1 s.
          float slowDownTime = targetAttacker.BehindPlayerDistance / PlayerCar.VerticalSpeed;
          float slowDownLerpTime = Mathf.Min(slowDownTime * 0.5f, SLOW_DOWN_LERP_TIME);
          SlowDownTime(slowDownLerpTime);
          // The hint points away from the player's side of X = 0: a player right of 0 is told to
          // swipe left.
          m_HintDirection = 1f;
          if (playerBounds.center.x > 0f) {
            m_HintDirection = -1f;
          }
          m_LoopHint = true;
          ShowHandHint();
          m_RestrictMovement = true;
          PlayerCar.MovementController.IgnoreTimeScale = true;
        }
        /**
         * Optional
         * If player is within restricted zone, but in front of the ammer
         **/
        else if (!isBehindAttacker && !TimeScaler.Instance.IsNormalSpeed && !TimeScaler.Instance.IsLerping) {
          m_LoopHint = false;
          ResumeTime();
        }
      }
      // Player hit
      else if (targetHitter != null) {
        m_CurrentRammerState = eChaseState.HITTING;
        Bounds ammerBounds = targetHitter.Collider().bounds;
        float xDirectionToAmmer = ammerBounds.center.x - playerBounds.center.x;
        // Time resumes only once the hold timer is not running or has finished, and only when the
        // player's horizontal speed has the same sign as the direction to the rammer.
        if (!m_HoldHintTimer.IsStarted || m_HoldHintTimer.IsDone) {
          if (!TimeScaler.Instance.IsLerping && xDirectionToAmmer * PlayerCar.MovementController.HorizontalSpeed > 0f && !m_LoopHint) {
            ResumeTime();
          }
        }
      }
      // Player already passed the ammer
      else {
        m_RestrictMovement = false;
        PlayerCar.MovementController.IgnoreTimeScale = false;
      }

      if (m_RestrictMovement) {
        SetRestrictedViewport();
      }
    }

    /// <summary>
    /// Starts the swipe at the top corner of the player's collider on the hint side. The point is
    /// converted from main camera world space to viewport and then to GUI camera world space, and
    /// the end point is shifted by the swipe distance.
    /// </summary>
    protected void ShowHandHint()
    {
      Bounds colliderBounds = PlayerCar.Collider.bounds;
      Vector3 worldPoint = new Vector3(m_HintDirection > 0f ? colliderBounds.max.x : colliderBounds.min.x, colliderBounds.max.y, 0f);
      worldPoint = CameraManager.Instance.MainCamera.WorldToViewportPoint(worldPoint); // WorldToViewport > ViewportToWorld is due to clamps
      worldPoint = CameraManager.Instance.GUICamera.ViewportToWorldPoint(worldPoint);

      Vector3 toPosition = worldPoint;
      toPosition.x += m_HintDirection * HAND_SWIPE_HINT_DISTANCE;

      m_HandHint.PlaySwipe(worldPoint, toPosition, 1f, OnHandHintDone);
    }

    /// <summary>
    /// Loops the swipe while m_LoopHint is set, by scheduling the next one instead of calling it
    /// directly.
    /// </summary>
    protected void OnHandHintDone()
    {
      if (m_LoopHint) {
        DelayCall.BySeconds(0.01f, ShowHandHint); // Prevent recursive call, but do it fast
      }
    }

    /// <summary>
    /// Slows time and loops a swipe pointing toward the rammer that has just finished its attack.
    /// It also starts the hold timer that delays the resume check in UpdateOnboardingHints.
    /// </summary>
    protected void ShowHitRammerHint(EnemyRammer toHit)
    {
      Bounds ammerCollider = toHit.Collider().bounds;
      Bounds myCollider = PlayerCar.Collider.bounds;
      SlowDownTime(SLOW_DOWN_LERP_TIME);
      m_HintDirection = Mathf.Sign(ammerCollider.center.x - myCollider.center.x);
      m_LoopHint = true;
      PlayerCar.MovementController.IgnoreTimeScale = true;
      ShowHandHint();
      m_RestrictMovement = true;

      m_HoldHintTimer.Start();
    }

    /// <summary>
    /// Passes the player's viewport X as the zone size: 1 - x when the hint points left, x when it
    /// points right. For example, x = 0.3 gives 0.7 or 0.3.
    /// </summary>
    protected void SetRestrictedViewport()
    {
      Vector2 viewportPos = CarUtilities.WorldToViewportPoint(CameraManager.Instance.MainCamera, m_CameraController, PlayerCar.transform.position);
      if (m_HintDirection < 0f) {
        PlayerCar.MovementController.RestrictZoneAroundEdge(0f, 1f - viewportPos.x, 0f, 0f);
      }
      else {
        PlayerCar.MovementController.RestrictZoneAroundEdge(viewportPos.x, 0f, 0f, 0f);
      }
    }

    /// <summary>
    /// Pausing is disabled while time is slowed. OnTimeScaleLerpComplete turns it back on only
    /// after time returns to normal.
    /// </summary>
    protected void SlowDownTime(float lerpTime = SLOW_DOWN_LERP_TIME)
    {
      m_PauseController.CanPause = false;
      TimeScaler.Instance.SetTargetTimeScale(ONBOARDING_TIME_SCALE, lerpTime, false, OnTimeScaleLerpComplete);
    }

    protected void ResumeTime()
    {
      TimeScaler.Instance.SetTargetTimeScale(1f, SPEED_UP_LERP_TIME, false, OnTimeScaleLerpComplete);
    }

    protected void OnTimeScaleLerpComplete()
    {
      if (TimeScaler.Instance.IsNormalSpeed) {
        m_PauseController.CanPause = true;
      }
    }

    /// <summary>
    /// Called when an onboarding attack completes or a rammer dies. It clears the zone restriction,
    /// the hint and the time-scale override, and resumes time if it was slowed.
    /// </summary>
    protected void ResetOnboarding()
    {
      m_RestrictMovement = false;
      PlayerCar.MovementController.RestrictZoneAroundEdge(0f, 0f, 0f, 0f);
      m_PauseController.CanPause = true;
      PlayerCar.MovementController.IgnoreTimeScale = false;
      m_HandHint.ClearHint();

      if (m_LoopHint)
      {
        PlayerCar.MovementController.IgnoreTimeScale = false;
      }

      if (!TimeScaler.Instance.IsNormalSpeed)
      {
        ResumeTime();
      }
    }

    protected void CheckForDeath()
    {
      // NOTE: only because OnDeath event is not registered (ApexPooledMono warning)
      m_ActiveUnits.RemoveAll(x => x.State == EnemyRammer.eAttackState.DEAD);
    }

    protected void SendReturnersToFormation()
    {
      // A returning rammer re-queues once it is within NEAR_TARGET_Y_DISTANCE of its formation Y.
      List<EnemyRammer> returners = m_ActiveUnits.FindAll(x => x.State == EnemyRammer.eAttackState.RETURNING);

      for (int i = 0; i < returners.Count; ++i)
      {
        if (IsNearTargetYDistance(returners[i]))
        {
          returners[i].ChangeState(EnemyRammer.eAttackState.NEXT_TO_ATTACK, -1f, -1f);
        }
      }
    }

    /// <summary>
    /// Ends an attack once the rammer has passed its target Y or has stopped closing distance.
    /// During onboarding with two rammers, it holds the rammer in place and shows the hint to hit
    /// it.
    /// </summary>
    protected void ReturnAttackers()
    {
      float targetWaitTimer = -1f;
      if (m_IsOnboarding && m_ActiveUnits.Count == 2)
      {
        targetWaitTimer = 9999f;  // Stay stopped until hit
      }

      List<EnemyRammer> attackers = m_ActiveUnits.FindAll(x => x.State == EnemyRammer.eAttackState.ATTACKING);

      for (int i = 0; i < attackers.Count; ++i)
      {
        // Because of short-circuiting, CheckRammerStuck, which updates the stored distance, runs
        // only on frames when the Y check fails.
        if (IsNearTargetYDistance(attackers[i]) || CheckRammerStuck(attackers[i])) {
          attackers[i].OnAttackComplete(targetWaitTimer);

          if (m_IsOnboarding && m_ActiveUnits.Count == 2) {
            ShowHitRammerHint(attackers[i]);
          }
        }
      }
    }

    /// <summary>
    /// Starts one attack at most per call, choosing the queued rammer nearest the player in X, and
    /// only if it is within AttackThresholdX. The interval timer gates attacks outside onboarding.
    /// </summary>
    protected void QueueAttackers()
    {
      // Timer makes sure there are short delays between attacks
      // If one rammer dies, give all active rammers time to reposition for distribution logic
      if (!m_IsOnboarding && m_AttackIntervalTimer.IsStarted && !m_AttackIntervalTimer.IsDone) {
        return;
      }

      List<EnemyRammer> queuedAttackers = m_ActiveUnits.FindAll(x => x.State == EnemyRammer.eAttackState.NEXT_TO_ATTACK && IsNearTargetYDistance(x));

      if (queuedAttackers.Count == 0) {
        return;
      }
      else if (OnAttackStart != null){
        // With fewer than two rammers during onboarding, the call returns early and keeps the
        // callback for later.
        if (m_IsOnboarding && m_ActiveUnits.Count < 2) {
          return;
        }

        // The callback is cleared before it is invoked, so it fires only once and the handler may
        // assign a new one.
        Action action = OnAttackStart;
        OnAttackStart = null;
        action();
      }

      float attackThreshold = AttackThresholdX;

      // Sort by closest to player
      queuedAttackers.Sort(SortByDistanceToPlayer);

      // Only one ammer attacks at a time
      if (Mathf.Abs(queuedAttackers[0].transform.position.x - PlayerCar.transform.position.x) <= attackThreshold) {
        float initialWaitTimer = -1f;
        if (m_IsOnboarding)
        {
          initialWaitTimer = 0f;
        }

        // During onboarding with two active rammers, the charge starts only when both are queued.
        // The interval timer restarts either way.
        if (!m_IsOnboarding || m_ActiveUnits.Count == 1 || queuedAttackers.Count == 2)
        {
          queuedAttackers[0].ChangeState(EnemyRammer.eAttackState.CHARGING_UP, m_Config.AttackChargeTime, initialWaitTimer);
        }
        m_AttackIntervalTimer.Start(m_Config.AttackInterval);
      }
    }

    /// <summary>
    /// Rammers that are not attacking go to their formation slot at the queue distance behind the
    /// player. A lone rammer follows the player's X instead.
    /// </summary>
    protected void SetFormationPositions()
    {
      Vector2 targetPosition = Vector2.zero;
      List<EnemyRammer> inFormation = m_ActiveUnits.FindAll(x => IsNotAttacker(x));

      for (int i = 0; i < inFormation.Count; ++i) {
        targetPosition.y = GetTargetYPosition(inFormation[i]);

        if (m_ActiveUnits.Count == 1) {
          targetPosition.x = PlayerCar.transform.position.x;
        }
        else {
          targetPosition.x = GetTargetXPosition(inFormation[i]);
        }
        inFormation[i].SetTargetPosition(targetPosition);
      }
    }

    /// <summary>
    /// An attacker's X is fixed on the first frame it has no AttackingX. After that it holds that
    /// X, so the player can steer out of the charge.
    /// </summary>
    protected void SetAttackersPositions()
    {
      // Attack start
      Vector2 targetPosition = Vector2.zero;
      List<EnemyRammer> attackers = m_ActiveUnits.FindAll(x => x.State == EnemyRammer.eAttackState.ATTACKING || x.State == EnemyRammer.eAttackState.ATTACK_END_DELAY);
      float attackThreshold = AttackThresholdX;

      for (int i = 0; i < attackers.Count; ++i) {
        targetPosition.y = GetTargetYPosition(attackers[i]);

        // Determine posiiton at start, so we dont track player movement during the attack
        if (attackers[i].AttackingX == null) {
          if (attackers[i].IsAttackingPlayer) {
            targetPosition.x = GetAttackTargetX(attackers[i]);
          }
          else {
            targetPosition.x = attackers[i].transform.position.x;
          }
          attackers[i].AttackingX = targetPosition.x;
        }
        else {
          targetPosition.x = attackers[i].AttackingX.Value;
        }

        attackers[i].SetTargetPosition(targetPosition);
      }
    }

    protected void SetWarningTargets()
    {
      // Warning near collisions
      List<EnemyRammer> warners = m_ActiveUnits.FindAll(x => x.State == EnemyRammer.eAttackState.WARNING);
      float attackThreshold = AttackThresholdX;
      // Y stays at the bottom of the player's collider, and only X is chosen per warner.
      Vector2 targetPosition = PlayerCar.Collider.bounds.min;

      for (int i = 0; i < warners.Count; ++i) {
        if (warners[i].IsAttackingPlayer) {
          targetPosition.x = GetAttackTargetX(warners[i]);
        }
        else {
          targetPosition.x = warners[i].transform.position.x;
        }

        warners[i].AttackingX = targetPosition.x; // Update this in case it changes because of swaps, to avoid sudden snaps
        warners[i].SetWarningTarget(targetPosition);
      }
    }

    /// <summary>
    /// Clamps the player's X into the rammer's slot ± threshold. For example, slot 2, threshold
    /// 1.01 and player at -1 give 0.99, so a rammer never leaves its lane to chase.
    /// </summary>
    protected float GetAttackTargetX(EnemyRammer rammer)
    {
      float x = GetTargetXPosition(rammer);
      float attackThreshold = AttackThresholdX;
      return Mathf.Clamp(PlayerCar.transform.position.x, x- attackThreshold, x + attackThreshold);
    }

    protected bool IsNotAttacker(EnemyRammer rammer)
    {
      return rammer.State == EnemyRammer.eAttackState.NEXT_TO_ATTACK || rammer.State == EnemyRammer.eAttackState.CHARGING_UP
        || rammer.State == EnemyRammer.eAttackState.WARNING || rammer.State == EnemyRammer.eAttackState.RETURNING;
    }

    /// <summary>
    /// Measured down from the bottom of the player's collider, then moved back by the rammer's
    /// front bumper offset. For example, player min Y 100, distance 5 and offset 1 give 94.
    /// </summary>
    protected float GetTargetYPosition(EnemyRammer rammer)
    {
      float y = PlayerCar.Collider.bounds.min.y;

      switch (rammer.State)
      {
        case EnemyRammer.eAttackState.ATTACKING:
        case EnemyRammer.eAttackState.ATTACK_END_DELAY:
          y -= m_Config.AttackEndDistanceToPlayerY;
          break;
        case EnemyRammer.eAttackState.NEXT_TO_ATTACK:
        case EnemyRammer.eAttackState.CHARGING_UP:
        case EnemyRammer.eAttackState.WARNING:
        case EnemyRammer.eAttackState.RETURNING:
          y -= m_Config.AttackerDistanceToPlayerY;
          break;
        // Any state not listed here keeps the player's bottom Y before the bumper offset.
        case EnemyRammer.eAttackState.WAITING_FOR_TRIGGER:
          break;
      }

      y -= rammer.FrontBumperOffset;

      return y;
    }

    /// <summary>
    /// Centre of the unit's slot when the road is split into equal slots. For example, index 1 of 3
    /// gives 3 / 6 = 0.5, the road centre, and index 0 gives 1 / 6.
    /// </summary>
    protected float GetTargetXPosition(EnemyRammer rammer)
    {
      int posId = m_ActiveUnits.IndexOf(rammer);
      float normalizedPositionId = (posId * 2 + 1) / (float)(m_ActiveUnits.Count * 2);

      return Mathf.Lerp(RoadLimits.Min, RoadLimits.Max, normalizedPositionId);
    }

    protected bool IsNearTargetYDistance(EnemyRammer rammer)
    {
      float target = GetTargetYPosition(rammer);
      float distance = target - rammer.transform.position.y;
      // An attacker counts as arrived once its Y is past the target (distance below zero), not
      // just near it.
      if (rammer.State == EnemyRammer.eAttackState.ATTACKING) {
        return distance < 0f;
      }
      return Mathf.Abs(distance) < NEAR_TARGET_Y_DISTANCE;
    }

    /// <summary>
    /// Never reports stuck during rammer onboarding. Otherwise a rammer is stuck when its
    /// behind-player distance changed by less than DOUBLE_EPSILON since the last call, which also
    /// stores the new distance.
    /// </summary>
    protected bool CheckRammerStuck(EnemyRammer enemyRammer)
    {
      if (!FTUXManager.Instance.RammerFTUXDone) {
        return false;
      }

      float deltaFrameDistance = Mathf.Abs(enemyRammer.PreviousDistanceToPlayer - enemyRammer.BehindPlayerDistance);
      enemyRammer.PreviousDistanceToPlayer = enemyRammer.BehindPlayerDistance;
      return deltaFrameDistance < DOUBLE_EPSILON;
    }

    /// <summary>
    /// Orders by absolute X distance to the player car, nearest first.
    /// </summary>
    protected int SortByDistanceToPlayer(EnemyRammer a, EnemyRammer b)
    {
      float distanceA = Mathf.Abs(a.transform.position.x - PlayerCar.transform.position.x);
      return distanceA.CompareTo(Mathf.Abs(b.transform.position.x - PlayerCar.transform.position.x));
    }

    /// <summary>
    /// Orders by absolute X, so units closest to X = 0 come first.
    /// </summary>
    protected int SortByDistanceToRoadCenter(EnemyRammer a, EnemyRammer b)
    {
      float distanceA = Mathf.Abs(a.transform.position.x);
      return distanceA.CompareTo(Mathf.Abs(b.transform.position.x));
    }

    protected int SortByXPosition(EnemyRammer a, EnemyRammer b)
    {
      return a.transform.position.x.CompareTo(b.transform.position.x);
    }

    #endregion
  }
}
