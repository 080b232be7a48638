/*
 * Runs a boss encounter as an ordered list of phases, each a helicopter, plane or mortar boss,
 * fought one after another. OnBegin loads the phase list from the current boss in
 * GameModeController and resets tracking. While no boss is up, GetActiveSegments hands out the
 * current phase's spawn segment, and then the main segment once OnSegmentSpawned or RegisterBoss
 * sets m_BossSpawned. RegisterBoss hooks each boss's death to OnBossDefeated, which moves to the
 * next phase and clears m_BossSpawned so the next spawn segment is requested. On the first loop,
 * the helicopter phase is forced, a taunt replaces the usual trigger handling, and a timer can end
 * the fight.
 */
#region

using System;
using System.Collections.Generic;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Enemy;
using TelraTia.BBDrift.GameModes.Bosses;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.ScriptableObjects;
using TelraTia.BBDrift.BossProgression;
using TelraTia.BBDrift.FTUX;
using UnityEngine;
using MaterialRampsVolumeSettingsSO = TelraTia.BBDrift.ScriptableObjects.MaterialRampsVolumeSettingsSO;

#endregion

namespace TelraTia.BBDrift.GameModes
{
    public class GameModeMultiTypeBossState : GameModeBossState
    {

        #region CONSTANTS

        /// <summary>
        /// Third argument given to RestrictZoneAroundEdge for the plane and helicopter phases; the
        /// mortar phase passes 0 for every edge.
        /// </summary>
        private const float SCREEN_LIMIT_HELI_MODE = 0.5f;
        private const BossUtilities.eBossTypes FTUX_PHASE_KEY = BossUtilities.eBossTypes.HELICOPTER;

        /// <summary>
        /// Localization key for the taunt that ShowMegatronFTUXTaunt plays on the first loop.
        /// </summary>
        private const string INTRODUCTION_FTUX_LOCALIZED_KEY = "FTUX_MEGATRON_PHRASE00";
     
        /// <summary>
        /// Sound key played with the taunt, paired with the BOSS_PLUS_SFX sequence type.
        /// </summary>
        private const string INCOMING_SFX_KEY = "TBBO_VOC_Incoming";

        #endregion

        #region Attributes

        /// <summary>
        /// Set by RegisterBoss only while still null, so only the first boss of each type is
        /// tracked; OnBegin clears them all.
        /// </summary>
        protected HeliEntity m_HeliEntity;
        protected PlaneEntity m_PlaneEntity;
        protected MortarCoordinator m_MortarEntity;
        [Space]
        [Header("Segments")]
        [SerializeField] protected Segment m_PlaneSpawnSegment;
        [SerializeField] protected Segment m_HeliSpawnSegment;
        [SerializeField] protected Segment m_MortarSpawnSegment;
        /// <summary>
        /// Returned by GetActiveSegments once the current boss has spawned or every phase is done.
        /// </summary>
        [SerializeField] protected Segment m_MainSegment;        
        /// <summary>
        /// Boss types in fight order, indexed by m_CurrentPhase. OnBegin refills it only when it is
        /// empty, so the list from the first run is kept on later runs.
        /// </summary>
        List<BossUtilities.eBossTypes> m_Phases = new List<BossUtilities.eBossTypes>(); 
        /// <summary>
        /// Parallel to m_Phases and read with the same index.
        /// </summary>
        List<BossDataManager.eBossSubType> m_PhasesVisual = new List<BossDataManager.eBossSubType>();

        /// <summary>
        /// Ticked only by UpdateState. On the first loop, RegisterBoss restarts it with the
        /// manager's forced-end duration and points m_OnDone at the override's TriggerEndOfFight.
        /// </summary>
        private BBDriftTimer m_FTUXFightTimer = new BBDriftTimer(10f, true);

        #endregion

        #region PROPERTIES

        /// <summary>
        /// Valid only while IsFinalPhase is false; at m_CurrentPhase == Count the list indexer
        /// throws.
        /// </summary>
        public BossUtilities.eBossTypes CurrentBoss => m_Phases[m_CurrentPhase];
        public BossDataManager.eBossSubType CurrentBossVisual => m_PhasesVisual[m_CurrentPhase];
        public bool IsFinalPhase => m_CurrentPhase >= m_Phases.Count;

        #endregion

        /// <summary>
        /// Index of the phase being fought; it reaches m_Phases.Count after the last defeat.
        /// </summary>
        private int m_CurrentPhase = 0;
        /// <summary>
        /// When true, GetActiveSegments returns the main segment instead of a spawn segment.
        /// </summary>
        bool m_BossSpawned = false;
        /// <summary>
        /// Spawn segment last handed out by GetActiveSegments, compared by reference in
        /// OnSegmentSpawned.
        /// </summary>
        Segment m_BossSegmentToSpawn; 
        /// <summary>
        /// Found in OnGameEntitiesSpawned rather than in RegisterBoss, and used for revive
        /// notification.
        /// </summary>
        MortarCoordinator m_MortarCoordinator;

        #region METHODS

        /// <summary>
        /// Updates the state and the tutorial fight timer.
        /// </summary>
        public override void UpdateState()
        {
            base.UpdateState();
            m_FTUXFightTimer.Update();
        }

        /// <summary>
        /// Loads the boss phases and resets the boss tracking.
        /// </summary>
        public override void OnBegin()
        {
            var gameModeController = InGameServiceLocator.Instance.GetService<GameModeController>();

            // The list is taken from the controller only when it is empty.
            if (m_Phases == null || m_Phases.Count < 1)
            {
                m_Phases = gameModeController.CurrentBoss.Phases;
                m_PhasesVisual = gameModeController.CurrentBoss.PhasesVisualType;
            }
            
            // Clears per-run tracking so phase 0's spawn segment is requested again on the next
            // GetActiveSegments call.
            m_HeliEntity = null;
            m_PlaneEntity = null;
            m_MortarEntity = null;
            m_MortarCoordinator = null;
            m_CurrentPhase = 0;
            m_BossSpawned = false;

            base.OnBegin();
        }

        /// <summary>
        /// Registers the boss.
        /// </summary>
        /// <param name="bossEntity">The game entity for the boss.</param>
        public override void RegisterBoss(GameEntity bossEntity)
        {
            base.RegisterBoss(bossEntity);
            
            // On the first loop, the run is flagged and, if the boss has a BossFTUXOverride, the
            // fight is force-ended when the timer expires.
            if (SingletonComponent<FTUXManager>.Instance.IsFirstLoop)
            {
                SingletonComponent<FTUXManager>.Instance.HasReachedFTUXMegatronInRun = true;
                
                BossFTUXOverride ftuxOverride = bossEntity.gameObject.GetComponentInChildren<BossFTUXOverride>();
                if (ftuxOverride != null)
                {
                    ftuxOverride.Init();
                    
                    m_FTUXFightTimer.m_OnDone = ftuxOverride.TriggerEndOfFight;
                    m_FTUXFightTimer.Start(FTUXManager.Instance.FirstBossFightDurationBeforeForceEnd);
                }
            }

            // Dispatch on the concrete type. A second boss of an already tracked type is not
            // hooked, but the movement restriction is still applied.
            if (bossEntity is PlaneEntity)
            {
                if (m_PlaneEntity == null)
                {
                    m_PlaneEntity = bossEntity as PlaneEntity;
                    if (m_PlaneEntity != null)
                    {
                        // Death of this boss drives phase progression through OnBossDefeated.
                        m_PlaneEntity.m_OnDeath += OnBossDefeated;
                        this.GameModeContext.UpdateEnemyList(m_PlaneEntity.gameObject);
                        m_BossSpawned = true;
                    }
                }
            
                m_PlayerCar.MovementController.RestrictZoneAroundEdge(0, 0, SCREEN_LIMIT_HELI_MODE, 0);
            }
            else if (bossEntity is HeliEntity)
            {
                if (m_HeliEntity == null)
                {
                    m_HeliEntity = bossEntity as HeliEntity;
                    if (m_HeliEntity != null)
                    {
                        m_HeliEntity.m_OnDeath += OnBossDefeated;
                        this.GameModeContext.UpdateEnemyList(m_HeliEntity.gameObject);
                        m_BossSpawned = true;
                    }
                }

                m_PlayerCar.MovementController.RestrictZoneAroundEdge(0, 0, SCREEN_LIMIT_HELI_MODE, 0);
            }
            else if (bossEntity is MortarCoordinator)
            {
                if (m_MortarEntity == null)
                {
                    m_MortarEntity = bossEntity as MortarCoordinator;
                    if (m_MortarEntity != null)
                    {
                        // The mortar's death event is used, not the coordinator's, and the mortar
                        // sequence starts as soon as it is registered.
                        m_MortarEntity.Mortar.OnDeath += OnBossDefeated;
                        this.GameModeContext.UpdateEnemyList(m_MortarEntity.gameObject);
                        m_MortarEntity.BeginMortarSequence();
                        m_BossSpawned = true;
                    }
                }
                
                // Lifts every edge restriction that a plane or helicopter phase may have set.
                m_PlayerCar.MovementController.RestrictZoneAroundEdge(0, 0, 0, 0);
            }
        }

        public override void OnSegmentSpawned(int segmentUnitLength, Segment segment)
        {
            base.OnSegmentSpawned(segmentUnitLength, segment);
            // Reference match against the pending spawn segment marks the boss as spawned before
            // it registers, so later calls return the main segment.
            if (!m_BossSpawned && m_BossSegmentToSpawn == segment)
            {
                m_BossSpawned = true;
                m_BossSegmentToSpawn = null;
            }
        }

        /// <summary>
        /// Remove all missiles when the player is respawned
        /// </summary>
        /// <param name="segmentSpawner">The segment spawner.</param>
        public override void OnPlayerRevived(SegmentSpawner segmentSpawner)
        {
            base.OnPlayerRevived(segmentSpawner);
            // Enemy projectiles are removed first, then each tracked boss gets its own revive
            // call.
            InGameServiceLocator.Instance.GetService<ProjectileController>().RemoveAllEnnemyProjectiles();
            if (m_MortarCoordinator != null)
                m_MortarCoordinator.OnPlayerRevived();
            if(m_HeliEntity != null)
                m_HeliEntity.OnPlayerRevived();
            if(m_PlaneEntity != null)
                m_PlaneEntity.OnPlayerRevived();
        }

        public override void OnGameEntitiesSpawned(List<GameEntity> spawnedEntities)
        {
            // On the first loop, only the first BossTriggerZone found gets the taunt handler, and
            // the base handling is skipped entirely.
            if (SingletonComponent<FTUXManager>.Instance.IsFirstLoop)
            {
                //Force the  BossTriggerZone event to only pop taunt
                for (int i = 0; i < spawnedEntities.Count; ++i)
                {
                    var bossTriggerZone = spawnedEntities[i].GetComponentInChildren<BossTriggerZone>();
                    if (bossTriggerZone != null)
                    {
                        bossTriggerZone.OnBossTriggered += ShowMegatronFTUXTaunt;
                        break;
                    }
                }
            }
            else
            {
                base.OnGameEntitiesSpawned(spawnedEntities);
            }
            
            // Check if one of the entity is a mortar coordinator to register it
            if (m_MortarCoordinator == null)
            {
                // Searches only until a coordinator is found; OnBegin clears it so each run
                // searches again.
                m_MortarCoordinator = spawnedEntities.Find(x => x is MortarCoordinator) as MortarCoordinator;
                if (m_MortarCoordinator != null && m_MortarCoordinator.Mortar != null)
                {
                    // RegisterBoss adds the coordinator's object to the enemy list, and the next
                    // line also adds the mortar's own object.
                    RegisterBoss(m_MortarCoordinator);
                    this.GameModeContext.UpdateEnemyList(m_MortarCoordinator.Mortar.gameObject);
                }
            }
        }

        /// <summary>
        /// Stops the tutorial fight timer and does the common cleanup.
        /// </summary>
        public override void OnEnd()
        {
            m_FTUXFightTimer.Stop();
            // Drops the callback so a later run does not call this run's override.
            m_FTUXFightTimer.m_OnDone = null;

            base.OnEnd();
        }

        protected override void OnBossDefeated()
        {
            // The case comes from the current phase, not from the entity that died. For example,
            // with phases [PLANE, HELICOPTER], the plane's death reports the plane and moves to
            // phase 1, and 1 != 2 skips the base call. The helicopter's death then moves to phase
            // 2 == Count, and base.OnBossDefeated runs.
            switch (m_Phases[m_CurrentPhase])
            {
                case BossUtilities.eBossTypes.HELICOPTER:
                    if (m_HeliEntity != null)
                    {
                        this.GameModeContext.OnEnemyDefeated(m_HeliEntity.gameObject);
                    }
                    break;
                case BossUtilities.eBossTypes.PLANE:
                    if (m_PlaneEntity != null)
                    {
                        this.GameModeContext.OnEnemyDefeated(m_PlaneEntity.gameObject);
                    }
                    break;
                case BossUtilities.eBossTypes.MORTAR:
                    if (m_MortarEntity != null)
                    {
                        this.GameModeContext.OnEnemyDefeated(m_MortarEntity.gameObject);
                        // Moves the mortar into its defeated state after reporting it.
                        m_MortarEntity.Mortar.SetState(EnemyMortar.eMortarState.PHASE_DEFEATED);
                    }
                    break;
            }
            m_CurrentPhase++;
            m_BossSpawned = false;
            // On the first loop, the base defeat handling runs after the first kill.
            if (m_CurrentPhase == m_Phases.Count || SingletonComponent<FTUXManager>.Instance.IsFirstLoop)
            {
                base.OnBossDefeated();
            }
        }

        public override List<Segment> GetActiveSegments()
        {
            // Phase-driven segments apply only during MAIN and ENTRY; other transitions use the
            // base selection.
            if(m_TransitionState == GameModeState.eTransitionState.MAIN || m_TransitionState == GameModeState.eTransitionState.ENTRY)
            {
                if (SingletonComponent<FTUXManager>.Instance.IsFirstLoop)
                {
                    // On the first loop, every call jumps straight to the helicopter's index in
                    // the phase list.
                    m_CurrentPhase = m_Phases.IndexOf(BossUtilities.eBossTypes.HELICOPTER);
                }
                    
                List<Segment> result = new List<Segment>(); 
                // Once the boss is up or all phases are done, only the main segment is offered.
                if (m_BossSpawned || m_CurrentPhase >= m_Phases.Count)
                {
                    result.Add(m_MainSegment);
                }
                else
                {
                    switch (m_Phases[m_CurrentPhase])
                    {
                        case BossUtilities.eBossTypes.HELICOPTER:
                            m_BossSegmentToSpawn = m_HeliSpawnSegment; 
                            result.Add(m_HeliSpawnSegment);
                            break;
                        case BossUtilities.eBossTypes.PLANE:
                            m_BossSegmentToSpawn = m_PlaneSpawnSegment; 
                            result.Add(m_PlaneSpawnSegment);
                            break;
                        case BossUtilities.eBossTypes.MORTAR:
                            m_BossSegmentToSpawn = m_MortarSpawnSegment; 
                            result.Add(m_MortarSpawnSegment);
                            break;
                        default:
                            // A phase type with no spawn segment leaves the result empty.
                            m_BossSpawned = false; //Skip the sequence of the current boss type
                            break;
                    }
                }
                return result;
            }
            else
            {
                return base.GetActiveSegments();
            }
        }

        /// <summary>
        /// Adds rain on top of the base intro.
        /// </summary>
        protected override void ShowBossIntroSequence(string bossName)
        {
            base.ShowBossIntroSequence(bossName);
            
            m_RainController.TriggerRainOn();
        }

        /// <summary>
        /// Stands in for the base trigger handling on the first loop. It plays the taunt with its
        /// sound, records the boss start, runs the main-to-boss colour ramp when a colorizer
        /// exists, starts the boss music and turns rain on.
        /// </summary>
        private void ShowMegatronFTUXTaunt(string bossName)
        {
            MegatronDialoguePanel megatronDialoguePanel = SingletonComponent<PersistentObjectManager>.Instance.MegatronDialoguePanel;
            megatronDialoguePanel.PlayMegatronInGameTaunt(INTRODUCTION_FTUX_LOCALIZED_KEY, 0, MegatronDialoguePanel.eSFXSequenceType.BOSS_PLUS_SFX, INCOMING_SFX_KEY);
            
            InGameServiceLocator.Instance.GetService<GameModeController>().TelemetryData.BossStarted();
            
            //Start Red Ramp
            if (this.GameModeContext.Colorizer != null)
            {
                this.GameModeContext.Colorizer.BeginTransition(m_MainRamp, m_BossRamp, m_ColorizeDuration);
            }
            
            PlayBossMusic();
            
            m_RainController.TriggerRainOn();
        }

        #endregion
    }
}
