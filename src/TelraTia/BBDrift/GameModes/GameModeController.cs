/*
 * Runs a single play session as a sequence of game-mode states, each paired with a biome, that are
 * held on a stack whose top is always the next state to play. Initialize must follow SeedRandom:
 * it refreshes difficulty data, loads the boss, score target and last biome, fills the stack,
 * starts its top state and subscribes to the segment spawner. Each spawned segment's length is
 * added to a per-mode distance tally. When the context reports a state complete, the controller
 * either ends the run on a beaten boss, skips ahead to the boss, or adds whichever mode is
 * furthest below its configured share of play, then pops and starts the next state.
 */
using System.Collections.Generic;
using UnityEngine;
using TelraTia.SeededRandom;
using System;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.BossProgression;
using TelraTia.BBDrift.Score;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.FTUX;
using TelraTia.Extensions;
using Random = TelraTia.SeededRandom.Random;

namespace TelraTia.BBDrift.GameModes
{
    public class GameModeController : MonoBehaviour, ISeed
    {
        public const string GAME_MODE_DEBUDGE_TAG = "GameModeController";

        /// <summary>
        /// Biome used for helicopter and mortar bosses, and the default for m_UpcomingBossBiome;
        /// plane bosses use the city instead.
        /// </summary>
        private const eBiomeId BOSS_BIOME = eBiomeId.DIRT;
        /// <summary>
        /// Starting value only; LoadPersistentData replaces it on every Initialize, with -1 when
        /// there is no boss outside the first loop.
        /// </summary>
        private const int DEFAULT_BOSS_TARGET = 400;

        [SerializeField]
        private GameModeContext m_Context = null;
        [SerializeField]
        private SegmentSpawner m_SegmentSpawner = null;
        [SerializeField]
        private GameOverController m_GameOverController = null;

        private Random m_Random;

        private eBiomeId m_LastSeenBiome;
        private eGameModeStateId m_LastSeenGameMode;
        /// <summary>
        /// Holds the boss state that sits at the bottom of the stack; it stays null when there is
        /// no active boss, so no boss state is pushed.
        /// </summary>
        private eGameModeStateId m_UpcomingBoss;
        /// <summary>
        /// Pairs of mode and biome, pushed in reverse play order so that Pop yields the next state;
        /// a boss entry, when present, sits at the bottom.
        /// </summary>
        private Stack<KeyValuePair<eGameModeStateId, eBiomeId>> m_StateSequence = new Stack<KeyValuePair<eGameModeStateId, eBiomeId>>();
        private ScoreController m_ScoreController;
        private GameModeControllerConfig m_GameModeConfig;

        private BossData m_CurrentBoss;
        private int m_ScoreBossTarget = DEFAULT_BOSS_TARGET;
        /// <summary>
        /// Distance in segment units per mode key; dodging keys have the biome appended, while
        /// other modes use the bare mode id, matching the keys built in
        /// GetModePercentageOfGameplay.
        /// </summary>
        private Dictionary<string, int> m_DistancesTravelled = new Dictionary<string, int>();

        private eBiomeId m_UpcomingBossBiome = BOSS_BIOME;
        private InGameTelemetryData m_TelemetryData = new InGameTelemetryData();

        /// <summary>
        /// Subscribing removes the handler before adding it, so one handler added twice is still
        /// called only once per spawned segment.
        /// </summary>
        public event OnSegmentSpawnedDelegate SegmentSpawned
        {
            add
            {
                m_SegmentSpawned -= value;
                m_SegmentSpawned += value;
            }
            remove
            {
                m_SegmentSpawned -= value;
            }
        }
        private event OnSegmentSpawnedDelegate m_SegmentSpawned;

        public bool IsEnabled
        {
            get
            {
                return enabled;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public int BossScoreTarget
        {
            get
            {
                return m_ScoreBossTarget;
            }
        }

        public int DifficultyLevel
        {
            get
            {
                return BossDataManager.Instance.DifficultyLevel;
            }
        }

        public bool BossScoreReached
        {
            get
            {
                return m_ScoreController.BossScoreReached;
            }
        }

        public BossData CurrentBoss
        {
            get
            {
                return m_CurrentBoss;
            }
        }

        /// <summary>
        /// Bosses that are not multi-type, and multi-type bosses whose state is not yet the current
        /// one, report true; only a running multi-type state can report an earlier phase.
        /// </summary>
        public bool IsBossFinalPhase
        {
            get
            {
                if (m_CurrentBoss.BossType == BossUtilities.eBossTypes.MULTI_TYPE)
                {
                    GameModeMultiTypeBossState multiTypeBossState = m_Context.CurrentGameModeState as GameModeMultiTypeBossState;
                    if (multiTypeBossState != null)
                        return multiTypeBossState.IsFinalPhase;
                }
                return true;
            }
        }

        /// <summary>
        /// For a multi-type boss this returns the running phase, or the first listed phase before
        /// the boss state starts; if no phases are set it logs an error and falls back to the
        /// MULTI_TYPE value itself.
        /// </summary>
        public BossUtilities.eBossTypes CurrentBossType
        {
            get
            {
                if (m_CurrentBoss.BossType == BossUtilities.eBossTypes.MULTI_TYPE)
                {
                    GameModeMultiTypeBossState multiTypeBossState = m_Context.CurrentGameModeState as GameModeMultiTypeBossState;
                    if (multiTypeBossState != null)
                        return multiTypeBossState.CurrentBoss;
                    else if (m_CurrentBoss.Phases != null)
                        return m_CurrentBoss.Phases[0];
                    else
                        Debug.LogError($"Current boss is of type ({nameof(BossUtilities.eBossTypes.MULTI_TYPE)}) but its phases have not been set!");
                }
                return m_CurrentBoss.BossType;
            }
        }

        /// <summary>
        /// Resolves the visual in the same order as CurrentBossType, using PhasesVisualType in
        /// place of Phases.
        /// </summary>
        public BossDataManager.eBossSubType CurrentBossVisual
        {
            get
            {
                if (m_CurrentBoss.BossType == BossUtilities.eBossTypes.MULTI_TYPE)
                {
                    GameModeMultiTypeBossState multiTypeBossState = m_Context.CurrentGameModeState as GameModeMultiTypeBossState;
                    if (multiTypeBossState != null)
                        return multiTypeBossState.CurrentBossVisual;
                    else if (m_CurrentBoss.PhasesVisualType != null)
                        return m_CurrentBoss.PhasesVisualType[0];
                    else
                        Debug.LogError($"Current boss is of type ({nameof(BossUtilities.eBossTypes.MULTI_TYPE)}) but its phases have not been set!");
                }
                return m_CurrentBoss.BossVisualType;
            }
        }

        public InGameTelemetryData TelemetryData
        {
            get
            {
                return m_TelemetryData;
            }
        }

        public string PlayersActiveSegmentName
        {
            get
            {
                return m_SegmentSpawner.GetPlayersActiveSegment().Name;
            }
        }

        public GameOverController GameOverController
        {
            get
            {
                return m_GameOverController;
            }
        }

        public float MaxMortarSpeed
        {
            get
            {
                return m_GameModeConfig.ActiveConfig.GameModeConfig.MortarModeMaxSpeed;
            }
        }

        private void Awake()
        {
            m_ScoreController = InGameServiceLocator.Instance.GetService<ScoreController>();
        }

        /// <summary>
        /// Removes the two handlers that Initialize adds, so neither the context nor the spawner
        /// calls into this object after it is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            m_Context.StateComplete -= OnStateCompleted;
            m_SegmentSpawner.SegmentSpawned -= OnSegmentSpawned;
        }

        /// <summary>
        /// SeedRandom must already have run, because PopulateStateStack draws from m_Random once
        /// the FTUX special segments are finished.
        /// </summary>
        public void Initialize()
        {
            // Difficulty is updated first so that the segments loaded on the next line and the
            // enemy data match the new level.
            UpdateProgressionDifficulty();
            m_Context.LoadSegmentsForDifficulty();
            // The config is read before any state completes, because OnStateCompleted and
            // GetModePercentageOfGameplay depend on it.
            m_GameModeConfig = ConfigLoader.Instance.GameModeConfig;
            m_Context.StateComplete += OnStateCompleted;
            // Sets m_UpcomingBoss, the boss biome and m_LastSeenBiome, all of which
            // PopulateStateStack reads to build the stack.
            LoadPersistentData();
            PopulateStateStack();

            KeyValuePair<eGameModeStateId, eBiomeId> nextState = m_StateSequence.Pop();
            // The top entry is normally STARTING_STATE, which PopulateStateStack pushes last; its
            // biome serves as both the previous and the new biome because nothing was played
            // before it.
            m_Context.SetCurrentState(nextState.Key, nextState.Value, nextState.Value);

            // The handler is attached before the spawner is initialized so that segments spawned
            // during initialization are also counted in the distance tally.
            m_SegmentSpawner.SegmentSpawned += OnSegmentSpawned;
            m_SegmentSpawner.Initalize();
            GameStatistics.Instance.FailedLastLoop = false;
            InitializeTelemetryData();
        }

        /// <summary>
        /// Without a FlowManager the seed comes from the object's position hash plus a stable hash
        /// of its name, so the same scene setup repeats the same sequence. With a FlowManager a
        /// derived instance is taken from the supplied generator, and a null generator throws.
        /// </summary>
        public void SeedRandom(Random random)
        {
            if (FlowManager.IsInstanceNull)
            {
                m_Random = new Random(transform.position.GetHashCode() + gameObject.name.GetStableHashCode());
            }
            else
            {
                if (random != null)
                {
                    m_Random = random.GetRandomInstance(this);
                }
                else
                {
                    throw new NullReferenceException("Random seed was null.  We must have a seed!");
                }
            }
            // The spawner receives this controller's instance, so segment choices and start-biome
            // choices draw from a single sequence.
            m_SegmentSpawner.SeedRandom(m_Random);
        }

        public int GetSeedOffset()
        {
            return 0;
        }

        /// <summary>
        /// Adds the segment length to the current mode's tally, then forwards the event to the
        /// context and after that to outside subscribers. For example, two 20-unit city dodging
        /// segments leave 40 under the dodging id with the city biome appended.
        /// </summary>
        public void OnSegmentSpawned(int segmentUnitLength, Segment segment, GameObject createdSegment)
        {
            string modeID = m_Context.CurrentGameModeState.m_GameModeStateId;
            if (modeID == eGameModeStateId.DODGING_STATE)
            {
                modeID += m_Context.CurrentGameModeState.CurrentBiome;
            }

            if (m_DistancesTravelled.ContainsKey(modeID))
            {
                m_DistancesTravelled[modeID] += segmentUnitLength;
            }
            else
            {
                m_DistancesTravelled.Add(modeID, segmentUnitLength);
            }

            m_Context.OnSegmentSpawned(segmentUnitLength, segment);
            if (m_SegmentSpawned != null)
                m_SegmentSpawned(segmentUnitLength, segment, createdSegment);
        }

        /// <summary>
        /// Records the revive, lets the current state react with the spawner, then logs a backup
        /// event with the car id, its evolution level and the segment the player is on.
        /// </summary>
        public void OnPlayerRevived()
        {
            m_TelemetryData.PlayerRevived();
            m_Context.CurrentGameModeState.OnPlayerRevived(m_SegmentSpawner);

            string carId = m_Context.PlayerCar.CurrentCar.ToString();
            int carLevel = PlayerCarsDataManager.Instance.CurrentEvolutionLevel(m_Context.PlayerCar.CurrentCar);
            m_TelemetryData.BackupCalled(carId, carLevel, PlayersActiveSegmentName);
        }

        /// <summary>
        /// The pushed state is played next, ahead of everything already on the stack, unless a
        /// completed boss score makes OnStateCompleted discard it.
        /// </summary>
        public void AddStateToStack(KeyValuePair<eGameModeStateId, eBiomeId> state)
        {
            m_StateSequence.Push(state);
        }

        private void InitializeTelemetryData()
        {
            string carId = m_Context.PlayerCar.CurrentCar.ToString();
            int carLevel = PlayerCarsDataManager.Instance.CurrentEvolutionLevel(m_Context.PlayerCar.CurrentCar);
            // With no active boss, the run is reported under the name "EndlessMode".
            string bossName = m_CurrentBoss != null ? m_CurrentBoss.BossName : "EndlessMode";
            m_Context.PlayerCar.Health.OnHealthDepleted += m_TelemetryData.PlayerDied;
            m_TelemetryData.Initialize(carId, carLevel, bossName);
            m_TelemetryData.RunStarted();

            // The save flag makes the FTUX-start telemetry go out once, not on every run.
            if (!SaveManager.Instance.FTUXStartedTelemetrySent)
            {
                FTUXManager.Instance.SendFTUXTelemetry();
                SaveManager.Instance.FTUXStartedTelemetrySent = true;
            }
        }

        /// <summary>
        /// Called by the context when a state ends; completedBiome is passed on as the previous
        /// biome, so the next state can transition away from it.
        /// </summary>
        private void OnStateCompleted(eGameModeStateId stateId, eBiomeId completedBiome)
        {
            bool bossDefeated = BossScoreReached;
            // A boss state that ends with the boss score reached ends the mode sequence: the
            // game-over controller is told, and the context is given no next state.
            if (bossDefeated && eGameModeStateId.IsBoss(stateId))
            {
                OnBossDefeated();
                m_Context.SetCurrentState(null);
                return;
            }

            // Once the score is reached during a non-boss state, every remaining non-boss entry is
            // dropped so that the boss is popped next. For example, [dodge dirt, boss] becomes
            // [boss].
            if (bossDefeated)
            {
                while (!eGameModeStateId.IsBoss(m_StateSequence.Peek().Key))
                {
                    m_StateSequence.Pop();
                }
            }
            else
            {
                // During the first loop, a chase state waiting on top is thrown away before the
                // next state is chosen.
                if (FTUXManager.Instance.IsFirstLoop)
                {
                    if (m_StateSequence.Count > 0)
                    {
                        if (m_StateSequence.Peek().Key == eGameModeStateId.CHASE_STATE)
                        {
                            m_StateSequence.Pop();
                        }
                    }

                }

                // Regular states run out when the stack is empty or only the boss is left, so one
                // more balancing mode is pushed on top of the boss to keep it waiting until its
                // score is reached.
                if (m_StateSequence.Count == 0 || eGameModeStateId.IsBoss(m_StateSequence.Peek().Key))
                {
                    ExtendStateStack();
                }
            }

            KeyValuePair<eGameModeStateId, eBiomeId> nextState = m_StateSequence.Pop();
            m_LastSeenBiome = nextState.Value;
            m_LastSeenGameMode = nextState.Key;
            List<GameModeControllerConfig.sGameModeLengthOverride> gameModeLengthOverrides = m_GameModeConfig.ActiveConfig.GameModeConfig.GameModeLengthOverrides;
            if (gameModeLengthOverrides != null)
            {
                // Stays at -1 when no override key matches the next mode and biome; the -1 is
                // still passed to SetCurrentState.
                int overrideLength = -1;
                for (int i = 0; i < gameModeLengthOverrides.Count; i++)
                {
                    var modeAndBiomeFromKey = SegmentDataManager.GetGameModeAndBiomeFromKey(gameModeLengthOverrides[i].ModeBiomeKey);
                    if (nextState.Value == modeAndBiomeFromKey.Value && nextState.Key == modeAndBiomeFromKey.Key)
                    {
                        overrideLength = gameModeLengthOverrides[i].LengthOverride;
                        break;
                    }
                }
                m_Context.SetCurrentState(nextState.Key, completedBiome, nextState.Value, overrideLength);
            }
            else
            {
                m_Context.SetCurrentState(nextState.Key, completedBiome, nextState.Value);
            }
        }

        /// <summary>
        /// Pushes one mode that differs from the last one played: the candidate with the largest
        /// gap between its target share and its actual share. Only chase, dodging and robot as the
        /// last mode lead to a push. After robot, only the two dodging biomes are compared, and a
        /// tie goes to dirt.
        /// </summary>
        private void ExtendStateStack()
        {
            if (m_LastSeenGameMode == eGameModeStateId.CHASE_STATE)
            {
                float dodgeCityPercent = GetModePercentageOfGameplay(eGameModeStateId.DODGING_STATE, eBiomeId.CITY);
                float dodgeDirtPercent = GetModePercentageOfGameplay(eGameModeStateId.DODGING_STATE, eBiomeId.DIRT);
                float robotPercent = GetModePercentageOfGameplay(eGameModeStateId.ROBOT_STATE);

                List<KeyValuePair<KeyValuePair<eGameModeStateId, eBiomeId>, float>> sizeLimitedGameModes = new List<KeyValuePair<KeyValuePair<eGameModeStateId, eBiomeId>, float>>()
                {
                    new KeyValuePair<KeyValuePair<eGameModeStateId, eBiomeId>, float>(new KeyValuePair<eGameModeStateId, eBiomeId>(eGameModeStateId.DODGING_STATE, eBiomeId.CITY), dodgeCityPercent),
                    new KeyValuePair<KeyValuePair<eGameModeStateId, eBiomeId>, float>(new KeyValuePair<eGameModeStateId, eBiomeId>(eGameModeStateId.DODGING_STATE, eBiomeId.DIRT), dodgeDirtPercent),
                    new KeyValuePair<KeyValuePair<eGameModeStateId, eBiomeId>, float>(new KeyValuePair<eGameModeStateId, eBiomeId>(eGameModeStateId.ROBOT_STATE, eBiomeId.BASE), robotPercent),
                };

                // The comparer has its parameters swapped, so the list is sorted from the largest
                // deficit to the smallest and element 0 is the most under-played mode.
                sizeLimitedGameModes.Sort((y, x) => x.Value.CompareTo(y.Value));

                // After chase, the candidates are city dodging, dirt dodging and robot.
                m_StateSequence.Push(sizeLimitedGameModes[0].Key);
            }
            else if (m_LastSeenGameMode == eGameModeStateId.DODGING_STATE)
            {
                if (m_LastSeenBiome == eBiomeId.CITY)
                {
                    float dodgeDirtPercent = GetModePercentageOfGameplay(eGameModeStateId.DODGING_STATE, eBiomeId.DIRT);
                    float chasePercent = GetModePercentageOfGameplay(eGameModeStateId.CHASE_STATE);
                    float robotPercent = GetModePercentageOfGameplay(eGameModeStateId.ROBOT_STATE);

                    // After city dodging, the candidates are dirt dodging, chase and robot; chase
                    // is entered in the dirt biome.
                    List<KeyValuePair<KeyValuePair<eGameModeStateId, eBiomeId>, float>> sizeLimitedGameModes = new List<KeyValuePair<KeyValuePair<eGameModeStateId, eBiomeId>, float>>()
                    {
                        new KeyValuePair<KeyValuePair<eGameModeStateId, eBiomeId>, float>(new KeyValuePair<eGameModeStateId, eBiomeId>(eGameModeStateId.DODGING_STATE, eBiomeId.DIRT), dodgeDirtPercent),
                        new KeyValuePair<KeyValuePair<eGameModeStateId, eBiomeId>, float>(new KeyValuePair<eGameModeStateId, eBiomeId>(eGameModeStateId.CHASE_STATE, eBiomeId.DIRT), chasePercent),
                        new KeyValuePair<KeyValuePair<eGameModeStateId, eBiomeId>, float>(new KeyValuePair<eGameModeStateId, eBiomeId>(eGameModeStateId.ROBOT_STATE, eBiomeId.BASE), robotPercent),
                    };

                    sizeLimitedGameModes.Sort((y, x) => x.Value.CompareTo(y.Value));

                    m_StateSequence.Push(sizeLimitedGameModes[0].Key);
                }
                else
                {
                    float dodgeCityPercent = GetModePercentageOfGameplay(eGameModeStateId.DODGING_STATE, eBiomeId.CITY);
                    float chasePercent = GetModePercentageOfGameplay(eGameModeStateId.CHASE_STATE);
                    float robotPercent = GetModePercentageOfGameplay(eGameModeStateId.ROBOT_STATE);


                    // After dirt dodging, the candidates are city dodging, chase and robot.
                    List<KeyValuePair<KeyValuePair<eGameModeStateId, eBiomeId>, float>> sizeLimitedGameModes = new List<KeyValuePair<KeyValuePair<eGameModeStateId, eBiomeId>, float>>()
                    {
                        new KeyValuePair<KeyValuePair<eGameModeStateId, eBiomeId>, float>(new KeyValuePair<eGameModeStateId, eBiomeId>(eGameModeStateId.DODGING_STATE, eBiomeId.CITY), dodgeCityPercent),
                        new KeyValuePair<KeyValuePair<eGameModeStateId, eBiomeId>, float>(new KeyValuePair<eGameModeStateId, eBiomeId>(eGameModeStateId.CHASE_STATE, eBiomeId.DIRT), chasePercent),
                        new KeyValuePair<KeyValuePair<eGameModeStateId, eBiomeId>, float>(new KeyValuePair<eGameModeStateId, eBiomeId>(eGameModeStateId.ROBOT_STATE, eBiomeId.BASE), robotPercent),
                    };

                    sizeLimitedGameModes.Sort((y, x) => x.Value.CompareTo(y.Value));

                    m_StateSequence.Push(sizeLimitedGameModes[0].Key);
                }
            }
            else if (m_LastSeenGameMode == eGameModeStateId.ROBOT_STATE)
            {

                float dodgeCityPercent = GetModePercentageOfGameplay(eGameModeStateId.DODGING_STATE, eBiomeId.CITY);
                float dodgeDirtPercent = GetModePercentageOfGameplay(eGameModeStateId.DODGING_STATE, eBiomeId.DIRT);

                // Example: city dodging at -0.1 and dirt dodging at 0.05 picks dirt, because -0.1
                // is not greater than 0.05.
                eBiomeId nextBiome = dodgeCityPercent > dodgeDirtPercent ? eBiomeId.CITY : eBiomeId.DIRT;

                m_StateSequence.Push(new KeyValuePair<eGameModeStateId, eBiomeId>(eGameModeStateId.DODGING_STATE, nextBiome));
            }
        }

        /// <summary>
        /// Builds the opening stack from the bottom up, so the play order is the start state, the
        /// FTUX state when the special segments are unfinished, dodging in the start biome, dodging
        /// in the other biome, and then the boss.
        /// </summary>
        private void PopulateStateStack()
        {
            m_StateSequence.Clear();
            if (m_UpcomingBoss != null)
            {
                m_StateSequence.Push(new KeyValuePair<eGameModeStateId, eBiomeId>(m_UpcomingBoss.Value, m_UpcomingBossBiome));
            }

            eBiomeId biomeToUse = eBiomeId.CITY;

            if (FTUXManager.Instance.HasFinishedSpecialSegments)
            {
                // Until the FTUX special segments are finished the run always starts in the city;
                // after that, a random value above 0.5 picks dirt.
                biomeToUse = m_Random.value > .5f ? eBiomeId.DIRT : eBiomeId.CITY;
            }

            // The second dodging biome is based on the biome saved from the last session, not on
            // biomeToUse, so both dodging entries can use the same biome.
            eBiomeId otherBiome = m_LastSeenBiome == eBiomeId.CITY ? eBiomeId.DIRT : eBiomeId.CITY;
            m_StateSequence.Push(new KeyValuePair<eGameModeStateId, eBiomeId>(eGameModeStateId.DODGING_STATE, otherBiome));
            m_StateSequence.Push(new KeyValuePair<eGameModeStateId, eBiomeId>(eGameModeStateId.DODGING_STATE, biomeToUse));

            // The color-dodge transition is turned on for a city start and off for a dirt start;
            // the true argument is passed in both cases.
            if (biomeToUse == eBiomeId.CITY)
            {
                InGameServiceLocator.Instance.GetService<ColorDodgeTransitioner>().TransitionOn(true);
            }
            else
            {
                InGameServiceLocator.Instance.GetService<ColorDodgeTransitioner>().TransitionOff(true);
            }

            if (!FTUXManager.Instance.HasFinishedSpecialSegments)
            {
                AddFTUXStateToStack();
            }

            // Stored so that the next session can read which biome this run started in.
            SaveManager.Instance.PreviousStartBiome = biomeToUse.ToString();
            m_StateSequence.Push(new KeyValuePair<eGameModeStateId, eBiomeId>(eGameModeStateId.STARTING_STATE, biomeToUse));
        }

        private void AddFTUXStateToStack()
        {
            m_StateSequence.Push(new KeyValuePair<eGameModeStateId, eBiomeId>(eGameModeStateId.FTUX_STATE, eBiomeId.CITY));
        }

        /// <summary>
        /// Reads boss, score and biome data saved by earlier sessions, and sets the score the
        /// ScoreController requires before BossScoreReached becomes true.
        /// </summary>
        private void LoadPersistentData()
        {
            m_CurrentBoss = BossDataManager.Instance.GetActiveBoss(false, true);
            // In the first loop the target comes from the boss returned for the false/false
            // arguments rather than from m_CurrentBoss; outside it, -1 means there is no boss.
            if (FTUXManager.Instance.IsFirstLoop)
            {
                m_ScoreBossTarget = BossDataManager.Instance.GetActiveBoss(false, false).Points;
            }
            else
            {
                m_ScoreBossTarget = m_CurrentBoss != null ? m_CurrentBoss.Points : -1;
            }

            if (m_CurrentBoss != null)
            {
                switch (m_CurrentBoss.BossType)
                {
                    case BossUtilities.eBossTypes.HELICOPTER:
                        m_UpcomingBoss = eGameModeStateId.HELICOPTER_STATE;
                        m_UpcomingBossBiome = BOSS_BIOME;
                        break;
                    case BossUtilities.eBossTypes.MORTAR:
                        m_UpcomingBoss = eGameModeStateId.MORTAR_STATE;
                        m_UpcomingBossBiome = BOSS_BIOME;
                        break;
                    case BossUtilities.eBossTypes.PLANE:
                        m_UpcomingBoss = eGameModeStateId.PLANE_STATE;
                        m_UpcomingBossBiome = eBiomeId.CITY;
                        break;
                    // A multi-type boss uses the biome of its first phase: dirt for helicopter and
                    // mortar, city for plane.
                    case BossUtilities.eBossTypes.MULTI_TYPE:
                        m_UpcomingBoss = eGameModeStateId.MULTI_TYPE_BOSS_STATE;
                        switch (m_CurrentBoss.Phases[0])
                        {
                            case BossUtilities.eBossTypes.HELICOPTER:
                            case BossUtilities.eBossTypes.MORTAR:
                                m_UpcomingBossBiome = BOSS_BIOME;
                                break;
                            case BossUtilities.eBossTypes.PLANE:
                                m_UpcomingBossBiome = eBiomeId.CITY;
                                break;
                        }
                            break;
                }
            }
            else
            {
                m_UpcomingBoss = null;
            }
            
            // When the false/false query returns no boss, the required score is int.MaxValue, so
            // BossScoreReached should stay false and no early boss skip happens.
            if (BossDataManager.Instance.GetActiveBoss(false, false) != null)
            {
                m_ScoreController.SetScoreRequired(m_ScoreBossTarget);
            }
            else
            {
                m_ScoreController.SetScoreRequired(int.MaxValue);
            }

            // An empty saved value maps to NONE, and PopulateStateStack then treats NONE like dirt
            // when it picks the other biome.
            string lastBiome = SaveManager.Instance.LastSeenBiome;
            if (string.IsNullOrEmpty(lastBiome))
            {
                m_LastSeenBiome = eBiomeId.NONE;
            }
            else
            {
                m_LastSeenBiome = (eBiomeId)Enum.Parse(typeof(eBiomeId), lastBiome);
            }
        }

        /// <summary>
        /// Returns the target share minus the actual share of distance, so positive values mean the
        /// mode is under-played. For example, with 300 units of city dodging out of 500 and a city
        /// target of 0.4, it returns 0.4 - 0.6 = -0.2.
        /// </summary>
        private float GetModePercentageOfGameplay(eGameModeStateId state, eBiomeId biome = eBiomeId.NONE)
        {
            // An empty tally returns 0 for every mode, which also avoids dividing by a total of
            // zero.
            if (m_DistancesTravelled.Count == 0)
            {
                return 0;
            }

            // A biome is appended only when one is given, so the key matches the way
            // OnSegmentSpawned stores dodging distance per biome and other modes without a biome.
            string targetModeId = state;
            if (biome != eBiomeId.NONE)
            {
                targetModeId += biome;
            }

            int targetModeDistance = 0;
            int totalDistance = 0;

            foreach (KeyValuePair<string, int> modeDistPair in m_DistancesTravelled)
            {
                if (modeDistPair.Key == targetModeId)
                {
                    targetModeDistance += modeDistPair.Value;
                }
                totalDistance += modeDistPair.Value;
            }

            // States without a configured target keep 0 here and so only show a negative deficit;
            // the targets are compared with a 0 to 1 distance fraction.
            float targetPercent = 0;
            if (state == eGameModeStateId.CHASE_STATE)
            {
                targetPercent = m_GameModeConfig.ActiveConfig.GameModeConfig.ChaseTargetPercent;
            }
            else if (state == eGameModeStateId.DODGING_STATE)
            {
                if (biome == eBiomeId.CITY)
                {
                    targetPercent = m_GameModeConfig.ActiveConfig.GameModeConfig.DodgeCityTargetPercent;
                }
                else
                {
                    targetPercent = m_GameModeConfig.ActiveConfig.GameModeConfig.DodgeDirtTargetPercent;
                }
            }
            else if (state == eGameModeStateId.ROBOT_STATE)
            {
                targetPercent = m_GameModeConfig.ActiveConfig.GameModeConfig.RobotTargetPercent;
            }

            return targetPercent - (targetModeDistance / (float)totalDistance);
        }

        private void OnBossDefeated()
        {
            m_GameOverController.OnBossDefeated();
        }

        /// <summary>
        /// Raises or refreshes the difficulty level first, then reloads enemy config and entity
        /// attributes so that they are read at the updated level.
        /// </summary>
        private void UpdateProgressionDifficulty()
        {
            BossDataManager.Instance.UpdateDifficultyLevel();
            ConfigLoader.Instance.EnemyConfig.Load();
            EntityAttributesDataManager.Instance.Reload();
        }

        /// <summary>
        /// The length is in the same segment units that are added to the per-mode distance tally.
        /// </summary>
        public delegate void OnSegmentSpawnedDelegate(int length, Segment segmentData, GameObject createdSegment);
    }
}
