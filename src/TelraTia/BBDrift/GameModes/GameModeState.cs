/*
 * Drives one game mode through a fixed sequence of phases: optional biome transition, then entry,
 * main, bonus, exit and complete. Each UpdateState call runs the handler for the current phase,
 * and every phase except main advances once OnSegmentSpawned has fired since that phase began;
 * main waits on a subclass condition. SetTransitionState clears the spawn flag, notifies the
 * shared context and, when the new phase has no segments, runs that phase's handler at once, so
 * empty phases can be passed through in a single call. Segment lists come from per-biome
 * collections built by LoadSegmentCollectionsForDifficulty, with single-spawn segments filtered by
 * seen names, boss difficulty and FTUX progress.
 */
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.FTUX;
using TelraTia.BBDrift.GameModes.SegmentCollections;
using TelraTia.BBDrift.GameScene;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelraTia.BBDrift.GameModes
{
    public abstract class GameModeState : State
    {
        /// <summary>
        /// Per-biome entry, main and exit segment lists, replaced wholesale on each difficulty
        /// load.
        /// </summary>
        protected BiomeSegmentCollection m_Segments = new BiomeSegmentCollection();
        /// <summary>
        /// Names of single-spawn segments already used; FilterListForSingleSpawn checks it with
        /// Contains, and duplicates are allowed.
        /// </summary>
        protected List<string> m_SingleSpawnPreviouslySeen = new List<string>();
        [TypeSafeEnum(typeof(eGameModeStateId))]
        public string m_GameModeStateId;

        #region Properties
        public abstract float RemainingDistanceInUnits { get; }
        public eTransitionState TransitionState { get { return m_TransitionState; } }

        public eBiomeId PreviousBiome { get { return GameModeContext.PreviousBiome; } }
        public eBiomeId CurrentBiome { get { return GameModeContext.CurrentBiome; } }

        /// <summary>
        /// Casts the inherited context lazily and caches it once the cast succeeds; if the context
        /// is not a GameModeContext the cast yields null and is retried on the next access.
        /// </summary>
        protected GameModeContext GameModeContext
        {
            get
            {
                if (m_GameModeContext == null)
                {
                    m_GameModeContext = m_CurrentContext as GameModeContext;
                }
                return m_GameModeContext;
            }
        }
        #endregion

        protected eTransitionState m_TransitionState;
        /// <summary>
        /// Reset to false on every phase change; the biome transition, entry, bonus and exit phases
        /// complete only after it is set true again.
        /// </summary>
        protected bool m_HasSegmentSpawnedForTransition;
        protected PlayerCar m_PlayerCar;
        private GameModeContext m_GameModeContext;
        private const string MISSING_BIOME_ERROR_MSG = "No segment collection exists for {0} Biome. Returning first available biome.";

        #region State Overrides
        protected virtual void Awake()
        {
            // The serialized id doubles as the state machine id, so it must be set before the
            // state is registered or looked up.
            StateId = m_GameModeStateId;
            m_PlayerCar = InGameServiceLocator.Instance.GetService<PlayerCar>();
        }

        #region Base Overrides
        public override void OnBegin()
        {
            base.OnBegin();
            //Setup as part of enter condition
            if (PreviousBiome != CurrentBiome)
            {
                SetTransitionState(eTransitionState.BIOME_TRANSITON);
            }
            else
            {
                SetTransitionState(eTransitionState.ENTRY);
            }
        }

        public virtual void ForceEndState()
        {
            // Runs a single update, so the state only ends if the current phase's completion check
            // already passes.
            UpdateState();
        }

        public override void UpdateState()
        {
            base.UpdateState();

            switch (m_TransitionState)
            {
                case eTransitionState.BIOME_TRANSITON:
                    BiomeTransitionUpdate();
                    break;
                case eTransitionState.ENTRY:
                    EntryUpdate();
                    break;
                case eTransitionState.MAIN:
                    MainUpdate();
                    break;
                case eTransitionState.EXIT:
                    ExitUpdate();
                    break;
                case eTransitionState.COMPLETE:
                    // The state reports completion to the context rather than through
                    // GetNextStateId, and this branch runs on every update while the phase stays
                    // COMPLETE.
                    GameModeContext.OnStateComplete((eGameModeStateId)m_GameModeStateId, CurrentBiome);
                    break;
                case eTransitionState.BONUS:
                    BonusUpdate();
                    break;
            }
        }

        public override string GetNextStateId()
        {
            // Returns null so the base machine never picks the next state; the context decides
            // after OnStateComplete.
            return null;
        }
        #endregion Base Overrides

        #endregion

        #region Helpers

        #region SegmentSpawner

        #region Callbacks
        public virtual void OnSegmentSpawned(int segmentUnitLength, Segment segment)
        {
            // This flag is the signal that completes the spawn-gated phases on the next update.
            m_HasSegmentSpawnedForTransition = true;
        }

        public virtual void OnGameEntitiesSpawned(List<GameEntity> spawnedEntities)
        {
        }
        #endregion Callbacks
        public void SetTransitionState(eTransitionState state)
        {
            m_TransitionState = state;

            m_HasSegmentSpawnedForTransition = false;

            // The context is notified before the empty-phase check, so it sees every phase,
            // including those that are skipped straight away.
            GameModeContext.OnTransitionStateChange();

            ///Because some transition states can be empty, we want to skip to the next
            ///state if we happen to have no segements for the given state this frame.
            if (!HasSegmentsForTransition())
            {
                // MAIN is absent, so it waits for IsMainConditionComplete even with no segments.
                // Example cascade: main completes, BONUS has no lists in this base class and runs
                // BonusUpdate, EXIT with an empty list runs ExitUpdate, and the phase ends at
                // COMPLETE within one call.
                switch (m_TransitionState)
                {
                    case eTransitionState.ENTRY:
                        m_HasSegmentSpawnedForTransition = true;
                        EntryUpdate();
                        break;
                    case eTransitionState.EXIT:
                        m_HasSegmentSpawnedForTransition = true;
                        ExitUpdate();
                        break;
                    case eTransitionState.BONUS:
                        m_HasSegmentSpawnedForTransition = true;
                        BonusUpdate();
                        break;
                }
            }
        }

        /// <summary>
        /// Returns the live list held by the context or the collection, not a copy, except when
        /// single-spawn filtering builds a new one.
        /// </summary>
        public virtual List<Segment> GetActiveSegments()
        {
            List<Segment> segments = null;
            if (m_TransitionState == eTransitionState.BIOME_TRANSITON)
            {
                segments = GameModeContext.TransitionSegmentsForCurrentBiome;
                // Null entries are removed from the context's own list in place.
                segments.RemoveAll(x => x == null);
                if (segments != null && segments.Count > 0)
                {
                    return segments;
                }
                else
                {
                    // With no transition segments the phase jumps to entry, which may cascade
                    // further, and the lookup below then uses whatever phase is current.
                    SetTransitionState(eTransitionState.ENTRY);
                }
            }

            GameModeSegmentCollection collection = GetSegmentCollectionForActiveBiome();
            if (collection != null)
            {
                return GetSegmentsForTransitionState(collection);
            }
            // Reached only when no collection exists at all; it is null, or the transition list if
            // that list was emptied.
            return segments;
        }

        /// <summary>
        /// Not a pure query: in the biome transition phase it can switch to entry, and
        /// GetSegmentsForTransitionState can clear single-spawn flags.
        /// </summary>
        public virtual bool HasSegmentsForTransition()
        {
            List<Segment> segments = null;
            if (m_TransitionState == eTransitionState.BIOME_TRANSITON)
            {
                segments = GameModeContext.TransitionSegmentsForCurrentBiome;
                segments.RemoveAll(x => x == null);
                if (segments != null && segments.Count > 0)
                {
                    return true;
                }
                else
                {
                    SetTransitionState(eTransitionState.ENTRY);
                }
            }

            GameModeSegmentCollection collection = GetSegmentCollectionForActiveBiome();
            if (collection != null)
            {
                segments = GetSegmentsForTransitionState(collection);
            }
            return segments != null && segments.Count > 0;
        }

        #endregion  SegmentSpawner
        public virtual void OnPlayerRevived(SegmentSpawner segmentSpawner)
        {
            segmentSpawner.ClearOnScreenObstacles();
        }

        /// <summary>
        /// Each biome in the enum gets entry, main and exit lists covering a difficulty range; for
        /// example, difficulty 3 with 2 extra difficulties loads levels 3 through 5.
        /// </summary>
        public void LoadSegmentCollectionsForDifficulty(int difficulty)
        {
            m_Segments = new BiomeSegmentCollection();
            MinMaxInt minMaxInt = new MinMaxInt(difficulty, difficulty + RunProgression.NumAdditionalDifficultiesToLoad);
            foreach (eBiomeId biomeId in Enum.GetValues(typeof(eBiomeId)))
            {
                GameModeSegmentCollection collection = new GameModeSegmentCollection();
                collection.EntrySegments = LoadingManager.Instance.GetSegmentsByType((eGameModeStateId)m_GameModeStateId, biomeId, eTransitionState.ENTRY, minMaxInt);
                collection.MainSegments = LoadingManager.Instance.GetSegmentsByType((eGameModeStateId)m_GameModeStateId, biomeId, eTransitionState.MAIN, minMaxInt);
                collection.ExitSegments = LoadingManager.Instance.GetSegmentsByType((eGameModeStateId)m_GameModeStateId, biomeId, eTransitionState.EXIT, minMaxInt);
                m_Segments[biomeId] = collection;

            }
        }

        /// <summary>
        /// Stores the segment name, which is what FilterListForSingleSpawn compares against.
        /// </summary>
        public void AddSingleSpawnSegmentToSeen(string segment)
        {
            m_SingleSpawnPreviouslySeen.Add(segment);
        }
        #region Transition States
        protected virtual void BiomeTransitionUpdate()
        {
            if (IsBiomeTransitionComplete())
            {
                OnBiomeTransitionComplete();
            }
        }

        /// <summary>
        /// Subclasses can override these completion checks to gate a phase on something other than
        /// a spawned segment.
        /// </summary>
        protected virtual bool IsBiomeTransitionComplete()
        {
            return m_HasSegmentSpawnedForTransition;
        }

        protected virtual void OnBiomeTransitionComplete()
        {
            SetTransitionState(eTransitionState.ENTRY);
        }

        protected virtual void EntryUpdate()
        {
            if (IsStateEntryComplete())
            {
                OnEntryComplete();
            }
        }

        protected virtual bool IsStateEntryComplete()
        {
            return m_HasSegmentSpawnedForTransition;
        }

        protected virtual void OnEntryComplete()
        {
            SetTransitionState(eTransitionState.MAIN);
        }

        protected virtual void MainUpdate()
        {
            if (IsMainConditionComplete())
            {
                OnMainConditionComplete();
            }
        }

        /// <summary>
        /// The only phase condition a subclass must supply; main ends only when it returns true.
        /// </summary>
        protected abstract bool IsMainConditionComplete();

        protected virtual void OnMainConditionComplete()
        {
            // At runtime bonus follows main and precedes exit, whatever the enum order says.
            SetTransitionState(eTransitionState.BONUS);
        }

        protected virtual void BonusUpdate()
        {
            if (IsBonusConditionComplete())
            {
                OnBonusConditionComplete();
            }
        }

        protected virtual bool IsBonusConditionComplete()
        {
            return m_HasSegmentSpawnedForTransition;
        }

        protected virtual void OnBonusConditionComplete()
        {
            SetTransitionState(eTransitionState.EXIT);
        }

        protected virtual void ExitUpdate()
        {
            if (IsStateExitComplete())
            {
                OnExitComplete();
            }
        }

        protected virtual bool IsStateExitComplete()
        {
            return m_HasSegmentSpawnedForTransition;
        }

        protected virtual void OnExitComplete()
        {
            SetTransitionState(eTransitionState.COMPLETE);
        }
        #endregion Transition States
        #endregion Helper

        #region Segment Collection
        /// <summary>
        /// A missing biome is logged, and the first entry in the dictionary is used instead; if no
        /// collections are loaded this returns null.
        /// </summary>
        private GameModeSegmentCollection GetSegmentCollectionForActiveBiome()
        {
            GameModeSegmentCollection collection = null;
            if (!m_Segments.TryGetValue(CurrentBiome, out collection))
            {
                Debug.LogError(string.Format(MISSING_BIOME_ERROR_MSG, CurrentBiome));
                collection = m_Segments.FirstOrDefault().Value;
            }
            return collection;
        }

        /// <summary>
        /// The single-spawn flag for a phase is passed by ref so a failed filter turns it off and
        /// later calls return the plain list. Biome transition, bonus, complete and none return
        /// null here.
        /// </summary>
        protected List<Segment> GetSegmentsForTransitionState(GameModeSegmentCollection collection)
        {
            switch (m_TransitionState)
            {
                case eTransitionState.ENTRY:
                    if (collection.m_HasSingleSpawnEntry)
                    {
                        return FilterListForSingleSpawn(collection.EntrySegments, ref collection.m_HasSingleSpawnEntry);
                    }
                    else
                    {
                        return collection.EntrySegments;
                    }
                case eTransitionState.MAIN:
                    if (collection.m_HasSingleSpawnMain)
                    {
                        return FilterListForSingleSpawn(collection.MainSegments, ref collection.m_HasSingleSpawnMain);
                    }
                    else
                    {
                        return collection.MainSegments;
                    }

                case eTransitionState.EXIT:
                    if (collection.m_HasSingleSpawnExit)
                    {
                        return FilterListForSingleSpawn(collection.ExitSegments, ref collection.m_HasSingleSpawnExit);
                    }
                    else
                    {
                        return collection.ExitSegments;
                    }

                default:
                    return null;
            }
        }

        /// <summary>
        /// A segment is eligible if it is single-spawn, its name is unseen, the boss difficulty is
        /// at least its minimum difficulty, and FTUX has not completed it. Example: [A eligible
        /// single, B normal] returns a new list [A]; once A is seen, A is removed from the original
        /// list, the flag is cleared, and [B] is returned.
        /// </summary>
        protected List<Segment> FilterListForSingleSpawn(List<Segment> list, ref bool hasSingle)
        {
            List<Segment> toReturn = new List<Segment>();
            List<Segment> toDelete = new List<Segment>();
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].m_IsSingleSpawn)
                {
                    //if single spawn has not been previously seen
                    if (!m_SingleSpawnPreviouslySeen.Contains(list[i].name) && Singleton<BossDataManager>.Instance.DifficultyLevel >= list[i].m_Difficulty.Min && !SingletonComponent<FTUXManager>.Instance.CompletedSingleSpawnSegments.Contains(list[i].name))
                    {
                        toReturn.Add(list[i]);
                    }
                    else
                    {
                        toDelete.Add(list[i]);
                    }
                }
            }
            // When any are eligible, only they are returned, and normal segments are left out of
            // the result for that call.
            if (toReturn.Count > 0)
            {
                return toReturn;
            }
            else
            {
                hasSingle = false;
                for (int i = 0; i < toDelete.Count; i++)
                {
                    // Ineligible single-spawn segments are removed from the stored collection list
                    // for good, not just from this result.
                    list.Remove(toDelete[i]);
                }
                return list;
            }
        }
        #endregion Segment Collection

        /// <summary>
        /// Declaration order is not the runtime order; the phases actually run main, then bonus,
        /// then exit, then complete.
        /// </summary>
        public enum eTransitionState
        {
            BIOME_TRANSITON,
            ENTRY,
            MAIN,
            EXIT,
            COMPLETE,
            BONUS,
            NONE
        }
    }
}
