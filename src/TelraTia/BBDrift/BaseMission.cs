/*
 * Holds one mission's config, tier, boss index, saved progress and resolved reward, and advances
 * progress from dispatched mission events. InstantiateMission picks a subclass whose class name
 * equals the key with the FTUX marker removed, falling back to BaseMission. The constructor loads
 * saved progress and then resolves the reward. HandleMissionEvent filters events through
 * ShouldHandleEvent, adds to or raises progress, sends telemetry on the step into completion, and
 * saves. Completed notifies FTUXManager for marked keys and dispatches a MISSION_COLLECTED event
 * that other missions can count.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.FTUX;
using TelraTia.BBDrift.GameEvents;
using TelraTia.BBDrift.Configs;

namespace TelraTia.BBDrift
{
    public class BaseMission : INotifiable
    {
        /// <summary>
        /// {0} is filled with the full ConfigData.Key, FTUX marker included, so a key K saves under
        /// "K_PROGRESS" and a marked key and its unmarked form keep separate progress.
        /// </summary>
        private const string PROGREE_SAVE_KEY = "{0}_PROGRESS";
        /// <summary>
        /// Keys containing this substring notify FTUXManager on completion, and CleanMissionKey
        /// strips it before type lookup, MISSION_KEY matching and telemetry.
        /// </summary>
        private const string FTUX_MISSION_REWARD_KEY = "FTUX";

        /// <summary>
        /// Candidates for InstantiateMission, matched by class name. Each needs a public
        /// constructor taking (MissionData, int, int, int), because Activator passes exactly those
        /// four arguments.
        /// </summary>
        private static readonly List<Type> DERIVED_MISSION_CLASSES = new List<Type>()
        {
            typeof(MissionDoubleDouble),
            typeof(MissionMovieBuff),
            typeof(MissionPickALane),
            typeof(MissionRoadie),
            typeof(MissionUpgradeArmour),
            typeof(MissionUpgradeBlaster),
            typeof(EvolveBumblebee),
            typeof(MissionGoldRushRobot),
            typeof(MissionCrystalineRobot),
            //Boosts
            typeof(MissionBlasterAmp),
            typeof(Mission3For1),
            typeof(MissionMagnetized),
            typeof(MissionLaserPickup),
            typeof(MissionProtected),
            typeof(MissionTargetSeaker),
        };

        /// <summary>
        /// Written only through CurrentProgress, whose setter caps it at the current objective.
        /// </summary>
        private int m_CurrentProgress;

        public MissionData ConfigData { get; private set; }
        public virtual string Description
        {
            get
            {
                return string.Format(LocalizationManager.Instance.GetLocalizedString(ConfigData.DescriptionFormat), NumericalObjectives, LocalizationManager.Instance.GetLocalizedString(ConfigData.FillerKey));
            }
        }
        public virtual bool ShowNumericalCounter { get { return true; } }
        /// <summary>
        /// Because the setter caps progress, a completed mission reports progress equal to the
        /// objective, never above it.
        /// </summary>
        public virtual bool IsCompleted { get { return (CurrentProgress >= NumericalObjectives); } }
        public virtual bool IsIncludedInMissionSelection { get { return true; } }
        public virtual bool IsCooldownAfterCompletion { get { return !ConfigData.HasNoCooldownAfterCompletion; } }
        public int CurrentProgress
        {
            get { return m_CurrentProgress; }
            set
            {
                // Only the upper bound is enforced: with an objective of 5, setting 7 stores 5,
                // while a negative value is stored as given.
                if (value > NumericalObjectives)
                {
                    value = NumericalObjectives;
                }
                m_CurrentProgress = value;
            }
        }
        public int CurrentIndex { get; private set; }
        public int CurrentTier { get; private set; }
        public int CurrentBossIndex { get; private set; }
        public int Reward { get; private set; }
        public eCurrencies RewardCurrency { get; private set; }
        public string Title { get { return LocalizationManager.Instance.GetLocalizedString(ConfigData.Title); } }
        public virtual string[] IconLayers { get { return ConfigData.IconLayerSprites; } }
        public string AtlasName { get { return "Missions"; } }
        /// <summary>
        /// The tier is clamped into the array, so tier 9 with three entries uses index 2 and a
        /// negative tier uses index 0.
        /// </summary>
        public int NumericalObjectives { get { return ConfigData.NumericalObjectives[UnityEngine.Mathf.Clamp(CurrentTier, 0, ConfigData.NumericalObjectives.Length - 1)]; } }
        public int Index { get { return CurrentIndex; } }

        /// <summary>
        /// The fields must be set before LoadProgress, because the progress setter reads
        /// NumericalObjectives and the save key needs ConfigData.Key. LoadReward needs the tier and
        /// boss index. LoadProgress is virtual and runs here, so a subclass override executes
        /// before the subclass constructor body.
        /// </summary>
        protected BaseMission(MissionData configData, int currentIndex, int currentTier, int bossIndex)
        {
            ConfigData = configData;
            CurrentIndex = currentIndex;
            CurrentTier = currentTier;
            CurrentBossIndex = bossIndex;
            LoadProgress();
            LoadReward();
        }
        /// <summary>
        /// Example: key "FTUXMissionRoadie" is cleaned to "MissionRoadie" and creates
        /// MissionRoadie. currentDifficultyIndex is passed on as the tier.
        /// </summary>
        public static BaseMission InstantiateMission(MissionData configData, int currentIndex, int currentDifficultyIndex, int bossIndex)
        {
            Type missionType = DERIVED_MISSION_CLASSES.Find(x => x.Name == CleanMissionKey(configData.Key));
            if (missionType != null)
            {
                return (BaseMission)Activator.CreateInstance(missionType, configData, currentIndex, currentDifficultyIndex, bossIndex);
            }
            //default mission
            return new BaseMission(configData, currentIndex, currentDifficultyIndex, bossIndex);
        }

        /// <summary>
        /// Finds the reward group named in the config and takes the reward and the currency at the
        /// tier, clamped separately into each list. For primary currency, that reward is only a
        /// lookup value: the row whose first value matches is used, or else the nearest row, and
        /// the final amount is that row's entry at the clamped boss index.
        /// </summary>
        public void LoadReward()
        {
            MissionsConfiguration.RewardGroup rewardGroup = MissionDataManager.Instance.GetRewardGroup().Find(delegate (MissionsConfiguration.RewardGroup group)
            {
                return group.Key == ConfigData.RewardGroup;
            });
            int index = UnityEngine.Mathf.Clamp(CurrentTier, 0, rewardGroup.Rewards.Count - 1);
            int rewardValue = rewardGroup.Rewards[index];
            // The currency list is clamped independently of the rewards list, so the two lists may
            // differ in length. Enum.Parse throws if the name is not an eCurrencies member.
            eCurrencies rewardCurrency = (eCurrencies)Enum.Parse(typeof(eCurrencies), rewardGroup.RewardCurrencyKeys[UnityEngine.Mathf.Clamp(CurrentTier, 0, rewardGroup.RewardCurrencyKeys.Count - 1)]);

            //Override primary currency reward values using the values defined in the CoinRewardLookup
            if (rewardCurrency == eCurrencies.PRIMARY_CURRENCY)
            {
                List<MissionsConfiguration.CoinRewardLookupList> rewardLookup = MissionDataManager.Instance.Config.Data.CoinRewardLookup;
                MissionsConfiguration.CoinRewardLookupList coinReward = rewardLookup.Find(delegate (MissionsConfiguration.CoinRewardLookupList x)
                {
                    return (x.ValuesAtBossIndex[0] == rewardValue);
                });

                if (coinReward == null)
                {
                    // We'll default to the closest coin rewards.
                    int closestSoFar = int.MaxValue;

                    for (int i = 0; i < rewardLookup.Count; i++)
                    {
                        int stepsFromTargetReward = UnityEngine.Mathf.Abs(rewardValue - rewardLookup[i].ValuesAtBossIndex[0]);
                        // Strict less-than keeps the earlier row on ties: target 150 with rows
                        // starting at 100 and 200 gives distance 50 both times, so the 100 row
                        // wins.
                        if (stepsFromTargetReward < closestSoFar)
                        {
                            closestSoFar = stepsFromTargetReward;
                            coinReward = rewardLookup[i];
                        }
                    }
                }
                // Example: boss index 3 with two values per row clamps to 1, giving the row's last
                // value.
                int bossIndex = UnityEngine.Mathf.Clamp(CurrentBossIndex, 0, coinReward.ValuesAtBossIndex.Count - 1);
                rewardValue = coinReward.ValuesAtBossIndex[bossIndex];
            }
            Reward = rewardValue;
            RewardCurrency = rewardCurrency;
        }
        public virtual void LoadProgress()
        {
            // Loading goes through the setter, so a saved value above the current tier's objective
            // is capped on load.
            CurrentProgress = SaveManager.Instance.Load(string.Format(PROGREE_SAVE_KEY, ConfigData.Key), 0);
        }
        public virtual void SaveProgress()
        {
            SaveManager.Instance.Save(string.Format(PROGREE_SAVE_KEY, ConfigData.Key), CurrentProgress);
        }
        public virtual void Completed()
        {
            // Contains matches the marker anywhere in the key, and FTUXManager receives the full
            // uncleaned key.
            if (ConfigData.Key.Contains(FTUX_MISSION_REWARD_KEY))
            {
                FTUXManager.Instance.CompleteMission(ConfigData.Key);
            }

            Dictionary<string, object> missionEventDictionary = new Dictionary<string, object>();
            // Any mission whose ObjectIDs include MISSION_COLLECTED gains 1 progress per collected
            // mission through ShouldHandleEvent.
            missionEventDictionary.Add("OBJECT_ID_KEY", "MISSION_COLLECTED");
            missionEventDictionary.Add("ADDED_VALUE_KEY", 1);

            GameEventDispatcher.DispatchEvent(new MissionEvent(missionEventDictionary));
        }

        public virtual void ResetProgress()
        {
            // The zero is persisted right away, so a reload does not restore the old count.
            CurrentProgress = 0;
            SaveProgress();
        }

        public virtual bool ShouldHandleEvent(MissionEvent missionEvent)
        {
            // The event matches by MISSION_KEY equal to this cleaned key, or by OBJECT_ID_KEY
            // listed in ObjectIDs. Either match is enough, and the casts throw if those values are
            // not strings.
            bool usesMissionKeyNotifications = missionEvent.Values.ContainsKey("MISSION_KEY") && ((string)missionEvent.Values["MISSION_KEY"]) == CleanMissionKey(ConfigData.Key);
            bool usesObjectIDNotifications = ConfigData.ObjectIDs != null && (missionEvent.Values.ContainsKey("OBJECT_ID_KEY") && ConfigData.ObjectIDs.Contains((string)missionEvent.Values["OBJECT_ID_KEY"]));
            return usesMissionKeyNotifications || usesObjectIDNotifications;
        }

        public virtual void HandleMissionEvent(MissionEvent missionEvent)
        {
            if (ShouldHandleEvent(missionEvent))
            {
                // Captured before any change so telemetry fires only when this event moves the
                // mission from incomplete to complete.
                bool completedBefore = IsCompleted;
                // Both keys may be present: the added value applies first, and NEW_VALUE_KEY can
                // then only raise progress. From 2, adding 1 gives 3, after which a new value of 2
                // is ignored and 4 is taken (subject to the cap).
                if (missionEvent.Values.ContainsKey("ADDED_VALUE_KEY"))
                {
                    CurrentProgress += (int)missionEvent.Values["ADDED_VALUE_KEY"];
                }
                if (missionEvent.Values.ContainsKey("NEW_VALUE_KEY"))
                {
                    int newValue = (int)missionEvent.Values["NEW_VALUE_KEY"];
                    if (newValue > CurrentProgress)
                        CurrentProgress = newValue;
                }
                if (!completedBefore && IsCompleted)
                {
                    Telemetry.Mission_Completed(CleanMissionKey(ConfigData.Key));
                }

                // Progress is saved for every matched event, even one carrying neither value key.
                SaveProgress();
            }
        }

        public static string CleanMissionKey(string originalKey)
        {
            // Every occurrence of the marker is removed, not just a leading one.
            return originalKey.Replace(FTUX_MISSION_REWARD_KEY, string.Empty);
        }
    }
}
