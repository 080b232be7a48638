using System;
using System.Collections.Generic;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameScene;
using UnityEngine;

namespace TelraTia.BBDrift.GameModes
{
    /// <summary>
    /// The run's game-mode state machine (a scene service): its states are the GameModeState components under it.
    /// It holds the current mode and biome, the biome-transition segments and the enemies the current mode waits
    /// for, and tells the GameModeController when a mode is complete.
    /// </summary>
    public class GameModeContext : Context
    {
        #region Fields

        [SerializeField] private ColorizeController m_Colorizer = null;

        private PlayerCar m_PlayerCar;
        private eBiomeId m_CurrentBiome = eBiomeId.NONE;
        private eBiomeId m_PreviousBiome = eBiomeId.NONE;
        private readonly Dictionary<eBiomeId, List<Segment>> m_TransitionSegments = new Dictionary<eBiomeId, List<Segment>>();
        private readonly List<GameObject> m_Enemies = new List<GameObject>();

        #endregion

        #region Events

        /// <summary>
        /// Raised by a mode once it is complete, with its id and the biome it ended in.
        /// </summary>
        public event Action<eGameModeStateId, eBiomeId> StateComplete;

        #endregion

        #region Properties

        public PlayerCar PlayerCar
        {
            get
            {
                if (m_PlayerCar == null)
                {
                    m_PlayerCar = InGameServiceLocator.Instance.GetService<PlayerCar>();
                }
                return m_PlayerCar;
            }
        }

        public GameModeState CurrentGameModeState
        {
            get { return m_CurrentState as GameModeState; }
        }

        public eBiomeId CurrentBiome
        {
            get { return m_CurrentBiome; }
            set { m_CurrentBiome = value; }
        }

        public eBiomeId PreviousBiome
        {
            get { return m_PreviousBiome; }
            set { m_PreviousBiome = value; }
        }

        /// <summary>
        /// A copy of the biome-transition segments that lead into the current biome (empty when there are none).
        /// </summary>
        public List<Segment> TransitionSegmentsForCurrentBiome
        {
            get
            {
                List<Segment> segments;
                if (m_TransitionSegments.TryGetValue(m_CurrentBiome, out segments))
                {
                    return new List<Segment>(segments);
                }
                return new List<Segment>();
            }
        }

        /// <summary>
        /// The enemies of the current mode not yet defeated.
        /// </summary>
        public int EnemiesRemaining
        {
            get { return m_Enemies.Count; }
        }

        public ColorizeController Colorizer
        {
            get { return m_Colorizer; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gives every mode its segments for the current difficulty and sorts the loaded biome-transition segments
        /// by the biome they lead into.
        /// </summary>
        public void LoadSegmentsForDifficulty()
        {
            int difficulty = BossDataManager.Instance.DifficultyLevel;

            foreach (State state in m_States)
            {
                GameModeState gameModeState = state as GameModeState;
                if (gameModeState != null)
                {
                    gameModeState.LoadSegmentCollectionsForDifficulty(difficulty);
                }
            }

            m_TransitionSegments.Clear();
            Segment[] library = LoadingManager.Instance.GetSegmentLibrary();
            for (int i = 0; i < library.Length; ++i)
            {
                if (library[i].m_TransitionType != GameModeState.eTransitionState.BIOME_TRANSITON)
                {
                    continue;
                }

                if (!m_TransitionSegments.ContainsKey(library[i].m_Biome))
                {
                    m_TransitionSegments.Add(library[i].m_Biome, new List<Segment>());
                }
                m_TransitionSegments[library[i].m_Biome].Add(library[i]);
            }
        }

        /// <summary>
        /// Begins the given mode in the next biome, coming from the completed one. A distance mode runs for the
        /// given length in segment units (its own length for a negative one). The enemies of the previous mode
        /// are no longer waited for.
        /// </summary>
        public void SetCurrentState(eGameModeStateId stateId, eBiomeId completedBiome, eBiomeId nextBiome, int lengthOverride = -1)
        {
            m_PreviousBiome = completedBiome;
            m_CurrentBiome = nextBiome;
            m_Enemies.Clear();

            GameModeDistanceState distanceState = GetState(stateId) as GameModeDistanceState;
            if (distanceState != null)
            {
                distanceState.LengthOverride = lengthOverride;
            }

            SetCurrentState(stateId.Value);
        }

        public void OnSegmentSpawned(int segmentUnitLength, Segment segment)
        {
            if (CurrentGameModeState != null)
            {
                CurrentGameModeState.OnSegmentSpawned(segmentUnitLength, segment);
            }
        }

        public void OnStateComplete(eGameModeStateId stateId, eBiomeId completedBiome)
        {
            if (StateComplete != null)
            {
                StateComplete(stateId, completedBiome);
            }
        }

        /// <summary>
        /// Tells the observers that the current mode moved to another of its transition states.
        /// </summary>
        public void OnTransitionStateChange()
        {
            NotifyObservers(CurrentGameModeState);
        }

        public void UpdateEnemyList(GameObject enemy)
        {
            if (!m_Enemies.Contains(enemy))
            {
                m_Enemies.Add(enemy);
            }
        }

        public void OnEnemyDefeated(GameObject enemy)
        {
            m_Enemies.Remove(enemy);
        }

        #endregion
    }
}
