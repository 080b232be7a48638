/*
 * Walks the player through onboarding states, each mapped in m_OnboardingSegments to a biome and a
 * segment list that GetActiveSegments hands out one at a time. Each SegmentSpawnEvent advances the
 * index. When a list runs out, a height past the last segment becomes that state's completion
 * threshold, and FTUXManager supplies the next state. Update checks the player car's height
 * against these thresholds, and OnWorldShift keeps them aligned with the world. ROBOT_NAVIGATE
 * instead completes on a BASE_DESTROY score event. RAMMERS ends this state after setting the biome
 * to DIRT, matching the CHASE_STATE and DIRT pair that OnBegin stacks.
 */
using System.Collections.Generic;
using UnityEngine;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.GameEvents;
using TelraTia.BBDrift.FTUX;
using TelraTia.BBDrift.Score;

namespace TelraTia.BBDrift.GameModes
{
    public class GameModeFTUXState : GameModeState
    {
        /// <summary>
        /// One onboarding step's setup: the state key, its biome, and the segments spawned in order
        /// while that state is current.
        /// </summary>
        [System.Serializable]
        public struct sOnboardingSegments
        {
            [TypeSafeEnum(typeof(eFTUXOnboardingStateId))]
            public string State;
            public eBiomeId Biome;
            public List<Segment> m_SpecialSegments;
        }

        [SerializeField] private List<sOnboardingSegments> m_OnboardingSegments = new List<sOnboardingSegments>();

        private List<Segment> m_CurrentSegmentList = new List<Segment>();
        /// <summary>
        /// Maps an onboarding state to the world height the player car must pass for that state to
        /// count as completed; entries are removed once passed.
        /// </summary>
        private Dictionary<eFTUXOnboardingStateId, float> m_StatePositionThreshold = new Dictionary<eFTUXOnboardingStateId, float>();
        private eFTUXOnboardingStateId m_CurrentFTUXState;
        /// <summary>
        /// Index into m_CurrentSegmentList of the segment GetActiveSegments returns next; it is
        /// reset to 0 on each state change and when the list wraps.
        /// </summary>
        private int m_CurrentFTUXStateSegmentIndex;
        private eBiomeId m_CurrentStateBiome = eBiomeId.CITY;

        // Special State associated for short introduction of Rammers
        private readonly KeyValuePair<eGameModeStateId, eBiomeId> RAMMER_STATE = new KeyValuePair<eGameModeStateId, eBiomeId>(eGameModeStateId.CHASE_STATE, eBiomeId.DIRT);
        private List<Segment> m_CachedList = new List<Segment>();
        /// <summary>
        /// Set when GetActiveSegments hands out a transition piece, so the next spawn event is
        /// consumed without advancing the segment index.
        /// </summary>
        private bool m_SpawnedTransitionPiece = false;

        public GameModeFTUXState() : base()
        {

        }

        private eFTUXOnboardingStateId CurrentOnboardingState
        {
            get { return m_CurrentFTUXState; }
            set
            {
                // Setting the same state again does nothing, so the index and segment list are not
                // reset mid-state.
                if (m_CurrentFTUXState != value)
                {
                    if (value == eFTUXOnboardingStateId.ROBOT_NAVIGATE)
                    {
                        // The score listener is subscribed only on entering ROBOT_NAVIGATE, which
                        // completes by a base being destroyed rather than by a height threshold;
                        // OnDestroy removes it.
                        GameEventDispatcher.AddEventHandler<ScoreEvent>(CheckForBaseDestroyed);
                    }

                    m_CurrentFTUXState = value;
                    sOnboardingSegments segments = m_OnboardingSegments.Find(x => x.State == m_CurrentFTUXState);
                    // Find returns a default struct when nothing matches, so this check keeps the
                    // previous segment list and biome if the state has no configured entry.
                    if (segments.State == m_CurrentFTUXState)
                    {
                        m_CurrentFTUXStateSegmentIndex = 0;
                        m_CurrentSegmentList = segments.m_SpecialSegments;
                        m_CurrentStateBiome = segments.Biome;
                    }
                }
            }
        }

        public override float RemainingDistanceInUnits
        {
            // MaxValue means the state never ends by distance; completion goes through FTUXManager
            // instead.
            get { return float.MaxValue; }
        }

        protected void Update()
        {
            if (m_StatePositionThreshold != null && m_StatePositionThreshold.Count > 0)
            {
                CheckStateCompleted();
            }
        }

        protected override void OnDestroy()
        {
            GameEventDispatcher.RemoveEventHandler<ScoreEvent>(CheckForBaseDestroyed);
            base.OnDestroy();
        }

        public override void ForceEndState()
        {
            
        }

        public void OnSegmentSpawned(SegmentSpawnEvent spawnEvent)
        {
            if (!m_SpawnedTransitionPiece)
            {
                // Reaching the end of the list means every segment for this state has been
                // spawned.
                ++m_CurrentFTUXStateSegmentIndex;
                if (m_CurrentFTUXStateSegmentIndex >= m_CurrentSegmentList.Count)
                {
                    m_CurrentFTUXStateSegmentIndex = 0;

                    // The threshold is the spawned segment's y plus its Length times 25; for
                    // example, y=100 with Length 4 gives 200. RAMMERS and ROBOT_NAVIGATE get no
                    // new entry because they complete by other means.
                    if (m_StatePositionThreshold.ContainsKey(CurrentOnboardingState))
                    {
                        m_StatePositionThreshold[CurrentOnboardingState] = spawnEvent.SegmentObject.transform.position.y + spawnEvent.Length * 25.0f;
                    }
                    else if (CurrentOnboardingState != eFTUXOnboardingStateId.RAMMERS && CurrentOnboardingState != eFTUXOnboardingStateId.ROBOT_NAVIGATE)
                    {
                        m_StatePositionThreshold.Add(CurrentOnboardingState, spawnEvent.SegmentObject.transform.position.y + spawnEvent.Length * 25.0f);
                    }

                    // Once FTUXManager reports the special segments finished, this state ends;
                    // otherwise the next onboarding state is adopted through the setter.
                    if (FTUXManager.Instance.HasFinishedSpecialSegments)
                    {
                        GameModeContext.OnStateComplete((eGameModeStateId)m_GameModeStateId, CurrentBiome);
                    }
                    else
                    {
                        eFTUXOnboardingStateId nextState = FTUXManager.Instance.NextOnboardingState;
                        CurrentOnboardingState = nextState;
                        // RAMMERS switches the context biome to DIRT and ends this state
                        // immediately.
                        if (m_CurrentFTUXState == eFTUXOnboardingStateId.RAMMERS)
                        {
                            GameModeContext.CurrentBiome = eBiomeId.DIRT;
                            GameModeContext.OnStateComplete((eGameModeStateId)m_GameModeStateId, CurrentBiome);
                        }
                        else if (CurrentOnboardingState == eFTUXOnboardingStateId.COMPLETED)
                        {
                            GameModeContext.OnStateComplete((eGameModeStateId)m_GameModeStateId, CurrentBiome);
                        }
                    }
                }
            }
            else
            {
                // The spawn was the transition piece, not a list entry, so only the flag is
                // cleared and the index stays put.
                m_SpawnedTransitionPiece = false;
            }
        }

        public override List<Segment> GetActiveSegments()
        {
            // Relies on m_CurrentSegmentList being non-empty and the index in range, which
            // OnSegmentSpawned keeps by wrapping to 0.
            Segment segment = m_CurrentSegmentList[m_CurrentFTUXStateSegmentIndex];
            m_CachedList.Clear();
            // At the start of a state's list, if the context biome differs from the state's biome,
            // the biome switches to the first segment's biome and a transition piece is served
            // first. The first segment follows on a later call once the biomes match.
            if (m_CurrentFTUXStateSegmentIndex == 0 && GameModeContext.CurrentBiome != m_CurrentStateBiome)
            {
                GameModeContext.PreviousBiome = GameModeContext.CurrentBiome;
                GameModeContext.CurrentBiome = segment.m_Biome;
                m_CachedList = GameModeContext.TransitionSegmentsForCurrentBiome;
                if (m_CachedList != null && m_CachedList.Count > 0)
                {
                    m_SpawnedTransitionPiece = true;
                    // Only the first transition piece is served, wrapped in a new list.
                    return new List<Segment> { m_CachedList[0] };
                }

                return m_CachedList;
            }

            m_CachedList.Add(segment);
            return m_CachedList;
        }

        public override void OnBegin()
        {
            GameEventDispatcher.AddEventHandler<SegmentSpawnEvent>(OnSegmentSpawned);

            // Pushes the CHASE_STATE and DIRT pair onto the controller's state stack for the
            // rammer introduction.
            InGameServiceLocator.Instance.GetService<GameModeController>().AddStateToStack(RAMMER_STATE);
            InGameServiceLocator.Instance.GetService<WorldShifter>().OnWorldShifted += OnWorldShift;
            // Resumes from FTUXManager's current onboarding state; through the setter, this loads
            // that state's segments and biome.
            CurrentOnboardingState = FTUXManager.Instance.CurrentOnboardingState;
            
            if (m_OnStateBegin != null)
            {
                m_OnStateBegin(this);
            }

            m_IsRunning = true;
            m_IsDone = false;

            // If onboarding resumes at RAMMERS, this state ends right after starting.
            if (CurrentOnboardingState == eFTUXOnboardingStateId.RAMMERS)
            {
                GameModeContext.OnStateComplete((eGameModeStateId)m_GameModeStateId, CurrentBiome);
            }
        }

        public override void OnEnd()
        {
            base.OnEnd();
            InGameServiceLocator.Instance.GetService<WorldShifter>().OnWorldShifted -= OnWorldShift;
            GameEventDispatcher.RemoveEventHandler<SegmentSpawnEvent>(OnSegmentSpawned);
        }

        public override void UpdateState()
        {
            
        }

        protected override bool IsMainConditionComplete()
        {
            return FTUXManager.Instance.GameModeStateCompleted();
        }

        void CheckStateCompleted()
        {
            List<string> completedStates = new List<string>();
            foreach (var keyvaluepair in m_StatePositionThreshold)
            {
                // A state counts as completed once the car's y is strictly above its threshold.
                if (m_PlayerCar.transform.position.y > keyvaluepair.Value)
                {
                    completedStates.Add(keyvaluepair.Key);
                    FTUXManager.Instance.CompleteOnboardingState(keyvaluepair.Key);
                }
            }

            // Removal happens after the loop because a Dictionary cannot be modified while it is
            // being enumerated.
            for(int i = 0; i < completedStates.Count; i++)
            {
                m_StatePositionThreshold.Remove((eFTUXOnboardingStateId)completedStates[i]);
            }
        }

        void OnWorldShift(Vector3 shift)
        {
            // Keys are copied to a list first, since assigning through the indexer while
            // enumerating Keys would invalidate the enumerator. Adding shift.y keeps thresholds in
            // step with the world; for example, 500 after a shift of -400 becomes 100.
            foreach (var key in new List<eFTUXOnboardingStateId>(m_StatePositionThreshold.Keys))
            {
                m_StatePositionThreshold[key] += shift.y;
            }
        }

        void CheckForBaseDestroyed(ScoreEvent scoreEvent)
        {
            // IsInstanceNull is checked so a score event arriving after FTUXManager is gone does
            // not touch it.
            if (scoreEvent.Type == ScoreController.eScoreType.BASE_DESTROY && !FTUXManager.IsInstanceNull)
            {
                FTUXManager.Instance.CompleteOnboardingState(eFTUXOnboardingStateId.ROBOT_NAVIGATE);
            }
        }
    }
}
