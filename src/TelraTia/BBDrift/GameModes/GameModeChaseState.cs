using System.Collections.Generic;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Enemy;
using TelraTia.BBDrift.FTUX;
using UnityEngine;

namespace TelraTia.BBDrift.GameModes
{
    /// <summary>
    /// The rammer chase: each rammer coordinator the segments bring starts a wave of rammers, within the enemy
    /// config's health budget and unit limits; the first one leads the squad and takes in the units of the others
    /// once their intro is done. The chase is over when the budget is spent and the squad destroyed, or when it has
    /// lasted the config's time for the boss level (the squad then drops its coins and leaves).
    /// </summary>
    public class GameModeChaseState : GameModeState
    {
        #region Fields

        private EnemyConfig m_Config;
        private RammerCoordinator m_MasterCoordinator;
        private readonly List<RammerCoordinator> m_Coordinators = new List<RammerCoordinator>();
        private readonly List<RammerCoordinator.eRammerType> m_SeenRammers = new List<RammerCoordinator.eRammerType>();
        private int m_RemainingHealth;
        private int m_SpawnedUnits;
        private float m_ChaseTime;
        private bool m_IsRammerSpawningStopped;
        private bool m_HasTimedOut;

        #endregion

        public GameModeChaseState() : base()
        {
        }

        #region Properties

        public override float RemainingDistanceInUnits
        {
            get { return -1; }
        }

        /// <summary>
        /// Whether the rammer onboarding runs and shows how to dodge an attack.
        /// </summary>
        public bool IsDodgingOnboarding
        {
            get { return IsOnboarding && CurrentChaseState == RammerCoordinator.eChaseState.DODGING; }
        }

        /// <summary>
        /// Whether the rammer onboarding runs and shows how to ram a rammer.
        /// </summary>
        public bool IsHittingOnboarding
        {
            get { return IsOnboarding && CurrentChaseState == RammerCoordinator.eChaseState.HITTING; }
        }

        public RammerCoordinator.eChaseState CurrentChaseState
        {
            get { return m_MasterCoordinator != null ? m_MasterCoordinator.CurrentRammerState : RammerCoordinator.eChaseState.DODGING; }
        }

        private bool IsOnboarding
        {
            get { return m_MasterCoordinator != null && !FTUXManager.Instance.RammerFTUXDone; }
        }

        private float MaxChaseTime
        {
            get
            {
                float maxTime;
                if (m_Config.ChaseStateMaxSecondsPerBossLevel != null
                    && m_Config.ChaseStateMaxSecondsPerBossLevel.TryGetValue(BossDataManager.Instance.DifficultyLevel, out maxTime))
                {
                    return maxTime;
                }
                return EnemyConfig.DEFAULT_MAX_CHASE_TIME_VALUE;
            }
        }

        #endregion

        #region State Overrides

        public override void OnBegin()
        {
            m_Config = ConfigLoader.Instance.EnemyConfig;
            m_MasterCoordinator = null;
            m_Coordinators.Clear();
            m_SeenRammers.Clear();
            m_RemainingHealth = m_Config.TotalHealth;
            m_SpawnedUnits = 0;
            m_ChaseTime = 0f;
            m_IsRammerSpawningStopped = false;
            m_HasTimedOut = false;

            base.OnBegin();
        }

        public override void OnEnd()
        {
            base.OnEnd();

            m_MasterCoordinator = null;
            m_Coordinators.Clear();
        }

        public override void UpdateState()
        {
            if (m_TransitionState == eTransitionState.MAIN && !m_HasTimedOut)
            {
                m_ChaseTime += Time.deltaTime;
                m_HasTimedOut = m_ChaseTime >= MaxChaseTime;
            }

            base.UpdateState();
        }

        /// <summary>
        /// Starts a wave of rammers on each rammer coordinator spawned, while the budget and the limits allow.
        /// </summary>
        public override void OnGameEntitiesSpawned(List<GameEntity> spawnedEntities)
        {
            base.OnGameEntitiesSpawned(spawnedEntities);

            for (int i = 0; i < spawnedEntities.Count; ++i)
            {
                RammerCoordinator coordinator = spawnedEntities[i] as RammerCoordinator;
                if (coordinator == null || m_IsRammerSpawningStopped || m_RemainingHealth <= 0)
                {
                    continue;
                }

                int aliveUnits = m_SpawnedUnits - (m_MasterCoordinator != null ? m_MasterCoordinator.CurrentDeadUnits.Count : 0);
                int maxUnits = Mathf.Min(m_Config.MaxUnitsPerWave, m_Config.MaxTotalUnits - aliveUnits);
                if (maxUnits <= 0)
                {
                    continue;
                }

                bool isMaster = m_MasterCoordinator == null;
                if (isMaster)
                {
                    m_MasterCoordinator = coordinator;
                }
                m_Coordinators.Add(coordinator);

                // The leading wave starts when the player reaches it, the reinforcements a little behind the player.
                List<EnemyRammer> units = coordinator.InitializeUnits(Mathf.Min(m_Config.MinUnitsPerWave, maxUnits), maxUnits, m_RemainingHealth,
                    OnUnitsCompletedIntro, isMaster, !isMaster, m_SeenRammers, this);

                for (int j = 0; j < units.Count; ++j)
                {
                    m_RemainingHealth -= units[j].Health;
                    if (!m_SeenRammers.Contains(units[j].RammerType))
                    {
                        m_SeenRammers.Add(units[j].RammerType);
                    }
                }
                m_SpawnedUnits += units.Count;
            }
        }

        protected override bool IsMainConditionComplete()
        {
            if (m_HasTimedOut)
            {
                return true;
            }

            if (m_MasterCoordinator == null || (!m_IsRammerSpawningStopped && m_RemainingHealth > 0))
            {
                return false;
            }

            return m_MasterCoordinator.TotalActiveUnits == 0 && m_Coordinators.TrueForAll(x => x.CurrentPendingUnits.Count == 0);
        }

        protected override void OnMainConditionComplete()
        {
            if (m_HasTimedOut && m_MasterCoordinator != null)
            {
                m_IsRammerSpawningStopped = true;
                m_MasterCoordinator.ClearAllActiveUnits();
            }

            base.OnMainConditionComplete();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The player's shield is up: the rammers lining up an attack call it off and go back to the formation.
        /// </summary>
        public void ActivateSideShield()
        {
            if (m_MasterCoordinator == null)
            {
                return;
            }

            List<EnemyRammer> units = m_MasterCoordinator.CurrentActiveUnits;
            for (int i = 0; i < units.Count; ++i)
            {
                if (units[i].State == EnemyRammer.eAttackState.CHARGING_UP || units[i].State == EnemyRammer.eAttackState.WARNING)
                {
                    units[i].ChangeState(EnemyRammer.eAttackState.RETURNING);
                }
            }
        }

        /// <summary>
        /// No more waves start in this chase.
        /// </summary>
        public void StopRammerSpawning()
        {
            m_IsRammerSpawningStopped = true;
        }

        #endregion

        #region Private Methods

        private void OnUnitsCompletedIntro(List<EnemyRammer> units)
        {
            if (m_MasterCoordinator != null)
            {
                m_MasterCoordinator.AddActiveUnits(units);
            }
        }

        #endregion
    }
}
