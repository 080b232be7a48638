/*
 * Tracks a player's first-session progress and persists it as delimited strings. Initialize loads
 * the config and saved state, writing all-false defaults on a first launch and skipping onboarding
 * when the profile already shows progress. It then derives the current phase from the first loop
 * flag still false. Phase flags, onboarding-state flags, completed onboarding missions and cleared
 * single-spawn segments each live in a collection that a Load method fills by splitting a saved
 * string and a Save method rebuilds in full. Complete methods update a collection and write it
 * back, and for phases and states they also send telemetry.
 */
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.PlayerInsights;
using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift.FTUX
{
    public class FTUXManager : SingletonComponent<FTUXManager>
    {
        /// <summary>
        /// Ends every entry in the saved strings, as in "A=True;B=False;", so the loaders skip the
        /// empty piece after the final separator.
        /// </summary>
        private const char DATA_SEPARATOR_KEY = ';';

        /// <summary>
        /// Splits one phase or onboarding-state entry into its name and its bool.ToString() value.
        /// </summary>
        private const char STATUS_SEPARATOR_KEY = '=';

        //We use these to differentiate if it's user triggered with the last mission segment or onboarding with an onboarding mission
        private const string UPGRADE_ARMOR_MISSION_KEY = "MissionUpgradeArmour";

        private const string UPGRADE_WEAPON_MISSION_KEY = "MissionUpgradeBlaster";

        private const string EVOLVE_MISSION_KEY = "EvolveBumblebee";

        public const string FTUX_MISSION_KEY = "FTUX";

        /// <summary>
        /// Written on first launch, so that SetCurrentState can index all four loop phases without
        /// a missing key.
        /// </summary>
        private readonly Dictionary<string, bool> FTUX_FIRST_LAUNCH_PHASE_INITIAL_VALUES = new Dictionary<string, bool>
        {
            { eFTUXStateId.FIRST_LOOP_STATE, false },
            { eFTUXStateId.SECOND_LOOP_STATE, false },
            { eFTUXStateId.THIRD_LOOP_STATE, false },
            { eFTUXStateId.FOURTH_LOOP_STATE, false },
            { eFTUXStateId.COMPLETED_STATE, false }
        };

        /// <summary>
        /// Recomputed by SetCurrentState from m_FTUXPhaseStatus, and the phase getters below
        /// compare against it.
        /// </summary>
        protected eFTUXStateId m_CurrentPhase;

        private FTUXConfig m_Config;

        /// <summary>
        /// Maps each onboarding state name to a done flag, built from the config's OnboardingStates
        /// list on first launch.
        /// </summary>
        private Dictionary<string, bool> m_OnboardingStateStatus = new Dictionary<string, bool>();

        private Dictionary<string, bool> m_FTUXPhaseStatus = new Dictionary<string, bool>();

        /// <summary>
        /// Onboarding missions that are neither completed nor in a current slot, queued in config
        /// order by Load.
        /// </summary>
        private Queue<MissionData> m_OnboardingMissions = new Queue<MissionData>();

        /// <summary>
        /// Holds keys without the FTUX suffix, so they match the bare keys compared in Load and the
        /// substring checks below.
        /// </summary>
        private List<string> m_CompletedOnboardingMissions = new List<string>();

        /// <summary>
        /// Suffix-stripped keys read from the three saved current-mission slots, which Load uses to
        /// avoid queuing a mission already in play.
        /// </summary>
        private List<string> m_ActiveOnboardingMissions = new List<string>();

        private List<string> m_CompletedSingleSpawnSegments = new List<string>();

        /// <summary>
        /// Runtime-only flag set through its property, and it is never written to the save data.
        /// </summary>
        private bool m_HasReachedFTUXMegatronInRun;

        #region Getter
        public CarUtilities.eCars StartingCharacter
        {
            // Enum.Parse throws if the configured name is not a CarUtilities.eCars value, and
            // ForcedPurchaseCharacter behaves the same way.
            get { return (CarUtilities.eCars)System.Enum.Parse(typeof(CarUtilities.eCars), m_Config.ActiveConfig.StartingCharacter); }
        }

        public bool IsForcingSecondCharacterUnlock
        {
            get { return m_Config.ActiveConfig.ForceSecondCharacterUnlock; }
        }

        public bool GiveFreeCurrencyForSecondCharacter
        {
            get { return m_Config.ActiveConfig.GiveFreeCurrencyForSecondCharacter; }
        }

        public CarUtilities.eCars ForcedPurchaseCharacter
        {
            get { return (CarUtilities.eCars)System.Enum.Parse(typeof(CarUtilities.eCars), m_Config.ActiveConfig.ForcedSecondCharacter); }
        }

        public bool HasSecondCharacterToUnlock
        {
            get
            {
                // True only while forcing is configured, fewer than two characters are unlocked
                // and the profile's net spending is zero or less.
                return IsForcingSecondCharacterUnlock &&
                SingletonComponent<PlayerCarsDataManager>.Instance.NumberOfCharactersUnlocked() < 2 &&
                Singleton<PlayerProfile>.Instance.CurrentPlayerProfile.NetSpending <= 0;
            }
        }

        public Dictionary<CarUtilities.eStat, int> StartingCharacterStats
        {
            get { return m_Config.ActiveConfig.StartingCharacterStats; }
        }

        // after the first boss, doesn't want the player to see the leaderboards until 3rd loop/boss
        public bool HasSeenLeaderboardAtPhaseThree
        {
            get
            {
                // Returns true while in the third loop phase and while the boss leaderboard flag
                // is still unset.
                return SaveManager.Instance.FTUXHasSeenBossLeaderboard == false && m_CurrentPhase == eFTUXStateId.THIRD_LOOP_STATE;
            }
        }

        // game flow during the first session seen, control a couple of things like:
        // Currency Start, points, progression power up, events
        public eFTUXStateId CurrentPhase
        {
            get { return m_CurrentPhase; }
        }

        //first loop available if this is the first story segment loop, no mission is available
        public bool IsFirstLoop
        {
            get { return m_CurrentPhase == eFTUXStateId.FIRST_LOOP_STATE; }
        }

        public bool AreMissionsUnlocked
        {
            // These thresholds rely on the comparison order of eFTUXStateId values, not on the
            // saved phase flags directly.
            get { return m_CurrentPhase >= eFTUXStateId.SECOND_LOOP_STATE; }
        }

        //this indicates if we can turn mission ui on 
        public bool HasSeenMissions
        {
            get { return m_CurrentPhase >= eFTUXStateId.THIRD_LOOP_STATE; }
        }

        public bool AreEventsUnlocked
        {
            get { return m_CurrentPhase >= eFTUXStateId.FOURTH_LOOP_STATE; }
        }

        public bool HasSeenEventScreen
        {
            get { return SaveManager.Instance.HasBeenToEventScreen; }
            set { SaveManager.Instance.HasBeenToEventScreen = value; }
        }

        // if this is true, show the ads. 
        public bool CanShowAds
        {
            // Ads depend on evolution progress, not on the current phase.
            get { return HasEvolvedCharacter; }
        }

        //should we enable score ?
        public bool EnableScore
        {
            get { return true; }
        }

        //Onboardings missions are specific to some segments we train the player for
        #region Onboarding Missions
        public bool HasOnboardingMissions
        {
            get { return m_OnboardingMissions.Count > 0; }
        }

        public MissionData DequeueNextOnboardingMission
        {
            // Each read removes a mission, and reading an empty queue throws
            // InvalidOperationException, so check HasOnboardingMissions first.
            get { return m_OnboardingMissions.Dequeue(); }
        }

        public List<MissionData> GetMissionData
        {
            get { return m_Config.ActiveConfig.OnboardingMissions; }

        }

        public List<MissionsConfiguration.RewardGroup> GetRewardGroup
        {
            get { return SingletonComponent<MissionDataManager>.Instance.Config.Data.RewardGroups; }

        }

        // needed for Run Ended && Mission Banner FTUX logic
        public bool HasFinishedSpecialSegments
        {
            get
            {
                // Returns true when no onboarding state is still false, which includes the case of
                // an empty dictionary.
                foreach (var segment in m_OnboardingStateStatus)
                {
                    if (segment.Value == false)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        // Signals to unlock the more apps button in the main menu
        public bool MoreAppsUnlocked
        {
            get { return AreEventsUnlocked; }
        }
        #endregion

        #region Story Onboarding Segments
        public bool RammerFTUXDone
        {
            get
            {
                // A state missing from the config-built dictionary counts as done, and
                // MortarFTUXDone follows the same rule.
                if (m_OnboardingStateStatus.ContainsKey(eFTUXOnboardingStateId.RAMMERS))
                {
                    return m_OnboardingStateStatus[eFTUXOnboardingStateId.RAMMERS];
                }
                return true;
            }
        }

        public bool MortarFTUXDone
        {
            get
            {
                if (m_OnboardingStateStatus.ContainsKey(eFTUXOnboardingStateId.MORTAR))
                {
                    return m_OnboardingStateStatus[eFTUXOnboardingStateId.MORTAR];
                }
                return true;
            }
        }

        public eFTUXOnboardingStateId CurrentOnboardingState
        {
            get
            {
                // Returns the first state in config order whose saved flag is false, and states
                // without a saved flag are passed over.
                List<string> list = m_Config.ActiveConfig.OnboardingStates;
                for (int i = 0; i < list.Count; i++)
                {
                    if (m_OnboardingStateStatus.ContainsKey(list[i]) &&
                        m_OnboardingStateStatus[list[i]] == false)
                    {
                        return list[i];
                    }
                }
                return eFTUXOnboardingStateId.COMPLETED;
            }
        }

        public eFTUXOnboardingStateId NextOnboardingState
        {
            get
            {
                List<string> list = m_Config.ActiveConfig.OnboardingStates;
                // Defaults to one past the end, so when no state is pending the result is
                // COMPLETED. Example: states [A, B, C] with A done and B pending give index 2 and
                // return C. With only C pending, index 3 is out of range and COMPLETED is
                // returned.
                int cachedIndex = list.Count;
                for (int i = 0; i < list.Count; i++)
                {
                    if (m_OnboardingStateStatus.ContainsKey(list[i]) &&
                        m_OnboardingStateStatus[list[i]] == false)
                    {
                        cachedIndex = i + 1;
                        break;
                    }
                }

                if (cachedIndex < list.Count && m_OnboardingStateStatus.ContainsKey(list[cachedIndex]))
                {
                    return list[cachedIndex];
                }
                return eFTUXOnboardingStateId.COMPLETED;
            }
        }
        #endregion

        #region Onboarding Missions Keys
        public string FirstFTUXMissionKey
        {
            // After Load these keys carry the appended FTUX suffix, and the config needs at least
            // two onboarding missions.
            get { return m_Config.ActiveConfig.OnboardingMissions[0].Key; }
        }

        public string SecondMissionKey
        {
            get { return m_Config.ActiveConfig.OnboardingMissions[1].Key; }
        }

        public bool HasCompletedFirstMission
        {
            // Counts any completed onboarding mission rather than a particular key, and the second
            // check needs at least two.
            get { return m_CompletedOnboardingMissions.Count > 0; }
        }

        public bool HasCompletedSecondMission
        {
            get { return m_CompletedOnboardingMissions.Count > 1; }
        }

        public bool BlasterUpgradeMissionCompleted
        {
            get
            {
                BaseMission[] missions = SingletonComponent<MissionDataManager>.Instance.Missions;
                bool completedFTUX = false;
                for (int i = 0; i < missions.Length; i++)
                {
                    // Substring match, so a live mission key carrying the FTUX suffix still
                    // matches. Completion counts whether it is found in the live missions or in
                    // the saved onboarding list.
                    if (missions[i] != null && missions[i].IsCompleted &&
                        missions[i].ConfigData.Key.Contains(UPGRADE_WEAPON_MISSION_KEY))
                    {
                        completedFTUX = true;
                    }
                }

                return m_CompletedOnboardingMissions.Contains(UPGRADE_WEAPON_MISSION_KEY) || completedFTUX;
            }
        }

        public bool ArmourUpgradeMissionCompleted
        {
            get
            {
                BaseMission[] missions = SingletonComponent<MissionDataManager>.Instance.Missions;
                bool completedFTUX = false;
                for (int i = 0; i < missions.Length; i++)
                {
                    if (missions[i] != null && missions[i].IsCompleted &&
                        missions[i].ConfigData.Key.Contains(UPGRADE_ARMOR_MISSION_KEY))
                    {
                        completedFTUX = true;
                    }
                }

                return m_CompletedOnboardingMissions.Contains(UPGRADE_ARMOR_MISSION_KEY) || completedFTUX;
            }
        }

        public bool UpgradeMissionsCompleted
        {
            get { return ArmourUpgradeMissionCompleted && BlasterUpgradeMissionCompleted; }
        }

        public void LoadStartingPlayerFunds()
        {
            // All three grants use the same source label, with amounts taken from the active FTUX
            // config.
            PlayerFunds.GiveCurrency<Fuel>("FirstLaunch", m_Config.ActiveConfig.StartingFuel);
            PlayerFunds.GiveCurrency<HardCurrency>("FirstLaunch", m_Config.ActiveConfig.StartingHardCurrency);
            PlayerFunds.GiveCurrency<SoftCurrency>("FirstLaunch", m_Config.ActiveConfig.StartingSoftCurrency);
        }

        public void LoadReinstallPlayerFunds()
        {
            // Fuel is granted up to the configured inventory capacity rather than the FTUX
            // starting amount.
            PlayerFunds.GiveCurrency<Fuel>("FirstLaunch",
                Singleton<FuelDataManager>.Instance.FuelConfig.ActiveConfig.InventoryCapacity);
            PlayerFunds.GiveCurrency<HardCurrency>("FirstLaunch", m_Config.ActiveConfig.StartingHardCurrency);
            PlayerFunds.GiveCurrency<SoftCurrency>("FirstLaunch", m_Config.ActiveConfig.StartingSoftCurrency);
        }

        public bool HasEvolvedCharacter
        {
            get
            {
                // Checks the saved list and the starting character's evolution level first, then
                // scans the live missions for a completed evolve key.
                if (m_CompletedOnboardingMissions.Contains(EVOLVE_MISSION_KEY) ||
                    SingletonComponent<PlayerCarsDataManager>.Instance.
                        CurrentEvolutionLevel(SingletonComponent<FTUXManager>.Instance.StartingCharacter) > 0)
                {
                    return true;
                }

                BaseMission[] missions = SingletonComponent<MissionDataManager>.Instance.Missions;
                if (missions != null)
                {
                    for (int i = 0; i < missions.Length; i++)
                    {
                        if (missions[i] != null && missions[i].IsCompleted &&
                            missions[i].ConfigData.Key.Contains(EVOLVE_MISSION_KEY))
                        {
                            return true;
                        }
                    }
                }

                return false;
            }
        }
        #endregion

        public List<string> CompletedSingleSpawnSegments
        {
            get { return m_CompletedSingleSpawnSegments; }
        }

        public float FTUXBossOverrideDamage
        {
            get { return m_Config.ActiveConfig.FirstBossDamageOverride; }
        }

        public float FTUXBossOverrideHealth
        {
            get { return m_Config.ActiveConfig.FirstBossHealthOverride; }
        }

        public float FirstBossFightDurationBeforeForceEnd
        {
            get { return m_Config.ActiveConfig.FirstBossFightDurationBeforeForceEnd; }
        }

        public float FirstBossMinHealthRatioBeforeForceEnd
        {
            get { return m_Config.ActiveConfig.FirstBossMinHealthRatioBeforeForceEnd; }
        }

        public bool HasReachedFTUXMegatronInRun
        {
            get { return m_HasReachedFTUXMegatronInRun; }
            set { m_HasReachedFTUXMegatronInRun = value; }
        }

        #endregion

        #region Methods
        public bool ProgressExists()
        {
            bool foundProgress = false;
            // Counts any sign of play beyond a fresh start: a second unlocked car, an evolved
            // starting character, or any stat above its configured starting level.
            List<CarUtilities.eCars> unlockedCars = SingletonComponent<PlayerCarsDataManager>.Instance.GetAllUnlockedCars();

            bool foundMoreThanOne = unlockedCars.Count > 1;

            if (!foundMoreThanOne)
            {
                if (SingletonComponent<PlayerCarsDataManager>.Instance.CurrentEvolutionLevel(StartingCharacter) > 0)
                {
                    foundProgress = true;
                }
                else
                {
                    foreach (var item in StartingCharacterStats)
                    {
                        int currentLevel = SingletonComponent<PlayerCarsDataManager>.Instance.StatLevel(StartingCharacter, item.Key);
                        // Example: a stat configured to start at level 1 counts as progress when
                        // saved at level 2, but not when saved at level 1.
                        if (currentLevel > item.Value)
                        {
                            foundProgress = true;
                            break;
                        }
                    }
                }
            }
            else
            {
                foundProgress = true;
            }

            return foundProgress;
        }

        public void SkipFTUX()
        {
            // Iterates every onboarding-state value, COMPLETED included, and
            // CompleteOnboardingState ignores values missing from the dictionary.
            List<TypeSafeEnum> onboardingStates = eFTUXOnboardingStateId.COMPLETED.Values;
            for (int i = 0; i < onboardingStates.Count; i++)
            {
                CompleteOnboardingState((eFTUXOnboardingStateId)onboardingStates[i].Value);
            }

            List<MissionData> onboardingMissions = GetMissionData;
            for (int i = 0; i < onboardingMissions.Count; i++)
            {
                // CompleteMission strips the FTUX suffix that Load appended to these config keys
                // and saves after each call.
                CompleteMission(onboardingMissions[i].Key);
            }

            // Empties the pending queue so that no onboarding mission is handed out after
            // skipping.
            while (m_OnboardingMissions.Count > 0)
            {
                m_OnboardingMissions.Dequeue();
            }

            List<eFTUXStateId> values = eFTUXStateId.STATE_ORDER;
            for (int i = 0; i < values.Count; i++)
            {
                // Each newly completed phase saves and recomputes m_CurrentPhase through
                // SetCurrentState.
                CompletedPhase((eFTUXStateId)values[i].Value);
            }

            SaveManager.Instance.FTUXFirstLaunch = false;
            SaveManager.Instance.FTUXHasSeenNarrative = true;
            SaveManager.Instance.HasBeenToEventScreen = true;
            SaveManager.Instance.FTUXHasUsedFreeContinue = true;
            SaveManager.Instance.FTUXHasSeenBossLeaderboard = true;
            SaveManager.Instance.FTUXhasReceivedSecondCharCurrency = true;

            SingletonComponent<MissionDataManager>.Instance.ResetCurrentMissions();
        }

        public void CompleteOnboardingState(eFTUXOnboardingStateId completed)
        {
            // Unknown states are ignored. A repeat call rewrites the same true flag and sends the
            // telemetry again.
            if (m_OnboardingStateStatus.ContainsKey(completed))
            {
                m_OnboardingStateStatus[completed] = true;
                SaveOnboardingSegmentStatus();

                // The COMPLETED marker is saved but not reported.
                if (completed != eFTUXOnboardingStateId.COMPLETED)
                {
                    global::Telemetry.FTUX_Steps((TypeSafeEnum)completed);
                }
            }
        }

        public void CompletedPhase(eFTUXStateId phase)
        {
            // Only a phase that exists and is still false is processed, so repeated calls save and
            // report it once.
            if (m_FTUXPhaseStatus.ContainsKey(phase) && m_FTUXPhaseStatus[phase] == false)
            {
                m_FTUXPhaseStatus[phase] = true;

                SavePhaseStatus();

                // Must follow the flag update so that m_CurrentPhase moves on to the next
                // unfinished loop.
                SetCurrentState();

                global::Telemetry.FTUX_Steps((TypeSafeEnum)phase);
            }
        }

        public void CompleteMission(string key)
        {
            // Stores the key without the FTUX suffix and does not filter duplicates, so SkipFTUX
            // can add a key that is already present.
            m_CompletedOnboardingMissions.Add(key.Replace(FTUX_MISSION_KEY, string.Empty));
            SaveCompletedMissions();
        }

        public bool GameModeStateCompleted()
        {
            // Indexes directly, so it throws KeyNotFoundException when the config has no RAMMERS
            // state.
            return m_OnboardingStateStatus[eFTUXOnboardingStateId.RAMMERS];
        }

        public void CompleteSingleSpawnSegment(string segment)
        {
            // A segment that is already recorded is neither added again nor saved.
            if (m_CompletedSingleSpawnSegments.Contains(segment) == false)
            {
                m_CompletedSingleSpawnSegments.Add(segment);
                SaveCompletedSingleSpawnSegments();
            }
        }

        public void SendFTUXTelemetry()
        {
            // swrve component will wait until it's initialized and send this event

            if (SwrveComponent.Instance.IsInitialized)
            {
                global::Telemetry.FTUX_Started();
            }
            else
            {
                // Before initialization, the start event is deferred by subscribing to the
                // initialization callback rather than being sent now.
                SwrveComponent.m_OnSwrveInitialized
                   += global::Telemetry.FTUX_Started;
            }

        }
        #endregion

        protected override void Initialize()
        {
            // The saved data is loaded before SetCurrentState, because SetCurrentState indexes the
            // phase dictionary that Load fills.
            base.Initialize();

            // load the data 
            Load();

            // set the current stage
            SetCurrentState();
        }

        private void FirstLaunchInit()
        {
            // Serialized in the same "name=False;" format that SavePhaseStatus writes, so
            // LoadPhaseStatus can read it back.
            string value = string.Empty;
            foreach (var status in FTUX_FIRST_LAUNCH_PHASE_INITIAL_VALUES)
            {
                value += status.Key;
                value += STATUS_SEPARATOR_KEY;
                value += status.Value.ToString();
                value += DATA_SEPARATOR_KEY;
            }
            SaveManager.Instance.FTUXPhaseStatus = value;


            string stateValue = string.Empty;
            for (int i = 0; i < m_Config.ActiveConfig.OnboardingStates.Count; i++)
            {
                stateValue += m_Config.ActiveConfig.OnboardingStates[i];
                stateValue += STATUS_SEPARATOR_KEY;
                // Every configured onboarding state starts as not done.
                stateValue += false.ToString();
                stateValue += DATA_SEPARATOR_KEY;
            }
            SaveManager.Instance.OnboardingStateStatus = stateValue;

            // Parses the just-written strings so both dictionaries exist before SkipFTUX marks
            // entries in them.
            LoadPhaseStatus();
            LoadOnboardingStateStatus();

            // When progress already exists, onboarding is skipped, reinstall funds are granted and
            // the started-telemetry flag is marked as sent.
            if (ProgressExists())
            {
                SkipFTUX();
                LoadReinstallPlayerFunds();
                SaveManager.Instance.FTUXStartedTelemetrySent = true;
            }
            else
            {
                LoadStartingPlayerFunds();
            }

            SaveManager.Instance.FTUXFirstLaunch = false;
        }

        private void SetCurrentState()
        {
            // Walks the four loop flags in order and stops at the first one still false. Example:
            // first two true and third false gives THIRD_LOOP_STATE, and all four true gives
            // COMPLETED_STATE.
            if (m_FTUXPhaseStatus[eFTUXStateId.FIRST_LOOP_STATE] == false)
            {
                m_CurrentPhase = eFTUXStateId.FIRST_LOOP_STATE;
                return;
            }

            if (m_FTUXPhaseStatus[eFTUXStateId.SECOND_LOOP_STATE] == false)
            {
                m_CurrentPhase = eFTUXStateId.SECOND_LOOP_STATE;
                return;
            }

            if (m_FTUXPhaseStatus[eFTUXStateId.THIRD_LOOP_STATE] == false)
            {
                m_CurrentPhase = eFTUXStateId.THIRD_LOOP_STATE;
                return;
            }

            if (m_FTUXPhaseStatus[eFTUXStateId.FOURTH_LOOP_STATE] == false)
            {
                m_CurrentPhase = eFTUXStateId.FOURTH_LOOP_STATE;
                return;
            }

            m_CurrentPhase = eFTUXStateId.COMPLETED_STATE;
        }

        private void Load()
        {
            // Must be set before FirstLaunchInit, which reads onboarding states and starting funds
            // from it.
            m_Config = Singleton<ConfigLoader>.Instance.FTUXConfig;

            if (SaveManager.Instance.FTUXFirstLaunch)
            {
                FirstLaunchInit();
            }
            else
            {
                LoadPhaseStatus();
                LoadOnboardingStateStatus();
            }

            LoadCompletedSingleSpawnSegments();

            // reset first to avoid outdated loads
            m_OnboardingMissions.Clear();

            LoadCompletedMissions();

            string currentMissionKey = string.Empty;
            m_ActiveOnboardingMissions.Clear();
            // Reads the three saved current-mission slots and skips any that are empty or missing.
            for (int i = 0; i < 3; i++)
            {
                currentMissionKey = SaveManager.Instance.Load(string.Format("CURRENT_MISSION{0}_KEY", i), null);
                if (string.IsNullOrEmpty(currentMissionKey) == false)
                {
                    m_ActiveOnboardingMissions.Add(currentMissionKey.Replace(FTUX_MISSION_KEY, string.Empty));
                }
            }

            for (int i = 0; i < m_Config.ActiveConfig.OnboardingMissions.Count; i++)
            {
                // The bare key is captured before the suffix is appended, because the completed
                // and active lists hold bare keys.
                currentMissionKey = m_Config.ActiveConfig.OnboardingMissions[i].Key;
                // Changes the config entry itself, so GetMissionData and the mission-key getters
                // return suffixed keys afterwards.
                m_Config.ActiveConfig.OnboardingMissions[i].Key += FTUX_MISSION_KEY;

                // A mission is queued only if it is neither completed nor already in a current
                // slot.
                if (m_CompletedOnboardingMissions.Contains(currentMissionKey) == false &&
                    m_ActiveOnboardingMissions.Contains(currentMissionKey) == false)
                {
                    m_OnboardingMissions.Enqueue(m_Config.ActiveConfig.OnboardingMissions[i]);
                }
            }
        }

        private void LoadCompletedSingleSpawnSegments()
        {
            // Cleared first so a reload does not duplicate entries.
            m_CompletedSingleSpawnSegments.Clear();

            string value = SaveManager.Instance.SingleSpawnSegmentCleared;
            if (string.IsNullOrEmpty(value) == false)
            {
                string[] data = value.Split(DATA_SEPARATOR_KEY);
                foreach (string str in data)
                {
                    if (string.IsNullOrEmpty(str))
                    {
                        continue;
                    }

                    m_CompletedSingleSpawnSegments.Add(str);
                }
            }
        }

        private void SaveCompletedSingleSpawnSegments()
        {
            string valueToSave = string.Empty;
            for (int i = 0; i < m_CompletedSingleSpawnSegments.Count; i++)
            {
                valueToSave += m_CompletedSingleSpawnSegments[i];
                valueToSave += DATA_SEPARATOR_KEY;
            }

            SaveManager.Instance.SingleSpawnSegmentCleared = valueToSave;
        }

        private void LoadCompletedMissions()
        {
            // A fresh list replaces any previous one before parsing.
            m_CompletedOnboardingMissions = new List<string>();

            string value = SaveManager.Instance.FTUXOnboardingMissionCompleted;
            if (string.IsNullOrEmpty(value) == false)
            {
                string[] data = value.Split(DATA_SEPARATOR_KEY);
                foreach (string str in data)
                {
                    if (string.IsNullOrEmpty(str))
                    {
                        continue;
                    }

                    m_CompletedOnboardingMissions.Add(str);
                }
            }
        }

        private void SaveCompletedMissions()
        {
            string valueToSave = string.Empty;
            for (int i = 0; i < m_CompletedOnboardingMissions.Count; i++)
            {
                valueToSave += m_CompletedOnboardingMissions[i];
                valueToSave += DATA_SEPARATOR_KEY;
            }

            SaveManager.Instance.FTUXOnboardingMissionCompleted = valueToSave;

            // Among the save methods here, only this one also calls SaveManager.Save() directly,
            // while the others just set a property.
            if (!SaveManager.IsInstanceNull)
            {
                SaveManager.Instance.Save();
            }
        }

        private void LoadPhaseStatus()
        {
            m_FTUXPhaseStatus = new Dictionary<string, bool>();

            string value = SaveManager.Instance.FTUXPhaseStatus;

            // A null saved string would make Split throw, but FirstLaunchInit writes one before
            // the first normal load.
            string[] statuses = value.Split(DATA_SEPARATOR_KEY);
            foreach (string str in statuses)
            {
                if (string.IsNullOrEmpty(str))
                {
                    continue;
                }

                string[] status = str.Split(STATUS_SEPARATOR_KEY);
                // Entries without exactly one '=' are logged and skipped, and an unparsable value
                // loads as false. bool.TryParse ignores case, so both "True" and "true" parse.
                if (status.Length != 2)
                {
                    Debug.LogError("Invalid entry in FTUX statuses.");
                    continue;
                }

                string name = status[0];
                bool currentStatus;
                if (bool.TryParse(status[1], out currentStatus) == false)
                {
                    currentStatus = false;
                }

                // A name repeated in the saved string makes Add throw.
                m_FTUXPhaseStatus.Add(name, currentStatus);
            }
        }

        private void SavePhaseStatus()
        {
            string value = string.Empty;
            foreach (var status in m_FTUXPhaseStatus)
            {
                value += status.Key;
                value += STATUS_SEPARATOR_KEY;
                value += status.Value.ToString();
                value += DATA_SEPARATOR_KEY;
            }

            SaveManager.Instance.FTUXPhaseStatus = value;
        }

        private void LoadOnboardingStateStatus()
        {
            m_OnboardingStateStatus = new Dictionary<string, bool>();

            string value = SaveManager.Instance.OnboardingStateStatus;

            // Parsed with the same format and rules as LoadPhaseStatus.
            string[] statuses = value.Split(DATA_SEPARATOR_KEY);
            foreach (string str in statuses)
            {
                if (string.IsNullOrEmpty(str))
                {
                    continue;
                }

                string[] status = str.Split(STATUS_SEPARATOR_KEY);
                if (status.Length != 2)
                {
                    Debug.LogError("Invalid entry in FTUX statuses.");
                    continue;
                }

                string name = status[0];
                bool currentStatus;
                if (bool.TryParse(status[1], out currentStatus) == false)
                {
                    currentStatus = false;
                }

                m_OnboardingStateStatus.Add(name, currentStatus);
            }
        }

        private void SaveOnboardingSegmentStatus()
        {
            string value = string.Empty;
            // Writes every state, done or not, so the next load restores the full dictionary.
            foreach (var status in m_OnboardingStateStatus)
            {
                value += status.Key;
                value += STATUS_SEPARATOR_KEY;
                value += status.Value.ToString();
                value += DATA_SEPARATOR_KEY;
            }

            SaveManager.Instance.OnboardingStateStatus = value;
        }


    }

}
