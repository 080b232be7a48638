using System;
using System.Collections.Generic;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.FTUX;
using TelraTia.BBDrift.GameEvents;
using UnityEngine;

namespace TelraTia.BBDrift
{
    /// <summary>
    /// Owns the player's missions: a slot each, offered from the FTUX onboarding missions first and then from the
    /// missions config, kept in the save, advanced by every <see cref="MissionEvent"/>, and freed when the reward of
    /// a completed one is collected; a freed slot gets a new mission once its refresh timer is done. A mission that
    /// completes in a run shows its toast on the run's notification panel.
    /// </summary>
    public class MissionDataManager : SingletonComponent<MissionDataManager>
    {
        public const int MISSION_COUNT = 3;

        private const string CURRENT_MISSION_KEY_SAVE_KEY = "CURRENT_MISSION{0}_KEY";
        private const string CURRENT_MISSION_TIER_SAVE_KEY = "CURRENT_MISSION{0}_TIER";
        private const string CURRENT_MISSION_BOSS_INDEX_SAVE_KEY = "CURRENT_MISSION{0}_BOSS_INDEX";
        private const string MISSION_TIMER_SAVE_KEY = "MISSION{0}_TIMER";
        private const string REWARD_LOCATION_FORMAT = "Mission_{0}";

        #region Fields

        private BaseMission[] m_Missions = new BaseMission[MISSION_COUNT];

        // When each slot may be given a new mission.
        private DateTime[] m_Timers = new DateTime[MISSION_COUNT];

        private MissionsConfiguration m_Config;

        private TelraTia.SeededRandom.Random m_Random;

        #endregion

        #region Properties

        /// <summary>
        /// The mission in each slot; null where the slot waits for a new one.
        /// </summary>
        public BaseMission[] Missions
        {
            get { return m_Missions; }
        }

        public MissionsConfiguration Config
        {
            get { return m_Config; }
        }

        /// <summary>
        /// The random of the missions' own choices (the offered mission, its tier, a mission's target).
        /// </summary>
        public TelraTia.SeededRandom.Random MyRandom
        {
            get { return m_Random; }
        }

        #endregion

        #region Public Methods

        public List<MissionsConfiguration.RewardGroup> GetRewardGroup()
        {
            return m_Config.Data.RewardGroups;
        }

        /// <summary>
        /// Gives the reward of the completed mission in the slot and frees the slot: a new mission is offered when
        /// the slot's timer is done, at once for a mission without cooldown. Nothing happens for an empty slot or a
        /// mission not completed, so a reward is collected once.
        /// </summary>
        public void CollectReward(int index)
        {
            BaseMission mission = m_Missions[index];
            if (mission == null || !mission.IsCompleted)
            {
                return;
            }

            GiveReward(mission);
            ClearMission(index);

            mission.Completed();
            mission.ResetProgress();

            if (mission.IsCooldownAfterCompletion)
            {
                List<float> intervals = m_Config.Data.MissionHoursInterval;
                float hours = intervals[Mathf.Clamp(index, 0, intervals.Count - 1)];
                SetTimer(index, ValidatedTimeHelper.CurrentTime.AddHours(hours));
            }
            else
            {
                SetTimer(index, DateTime.MinValue);
            }

            RefreshMissions();
        }

        /// <summary>
        /// Drops the current missions, their progress with them, and offers new ones at once.
        /// </summary>
        public void ResetCurrentMissions()
        {
            for (int i = 0; i < MISSION_COUNT; i++)
            {
                if (m_Missions[i] != null)
                {
                    m_Missions[i].ResetProgress();
                    ClearMission(i);
                }

                SetTimer(i, DateTime.MinValue);
            }

            RefreshMissions();
        }

        /// <summary>
        /// The empty slot that gets a new mission first (the first slot when none is empty).
        /// </summary>
        public int ShortestTimerIndex()
        {
            int shortest = -1;
            for (int i = 0; i < MISSION_COUNT; i++)
            {
                if (m_Missions[i] == null && (shortest < 0 || m_Timers[i] < m_Timers[shortest]))
                {
                    shortest = i;
                }
            }

            return Mathf.Max(shortest, 0);
        }

        /// <summary>
        /// The time left before the slot may get a new mission; zero or less when it may now.
        /// </summary>
        public TimeSpan TimeUntilTimerIsDone(int index)
        {
            return m_Timers[index] - ValidatedTimeHelper.CurrentTime;
        }

        #endregion

        #region Unity Methods

        protected override void Initialize()
        {
            base.Initialize();

            // The missions draw from the game's seed (SeededRandom.json), as its runs do.
            if (!TelraTia.SeededRandom.Root.IsInitialized)
            {
                ScriptableObject.CreateInstance<TelraTia.SeededRandom.RandomInitializer>().Load();
            }
            m_Random = new TelraTia.SeededRandom.Random(TelraTia.SeededRandom.Root.Seed);

            m_Config = ScriptableObject.CreateInstance<MissionsConfiguration>();
            m_Config.Load();

            LoadMissions();

            GameEventDispatcher.AddEventHandler<MissionEvent>(OnMissionEvent);
        }

        private void Update()
        {
            RefreshMissions();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            GameEventDispatcher.RemoveEventHandler<MissionEvent>(OnMissionEvent);
        }

        #endregion

        #region Private Methods

        private void OnMissionEvent(MissionEvent missionEvent)
        {
            for (int i = 0; i < MISSION_COUNT; i++)
            {
                if (m_Missions[i] != null)
                {
                    bool wasCompleted = m_Missions[i].IsCompleted;
                    m_Missions[i].HandleMissionEvent(missionEvent);

                    // A mission completed in a run is shown on the run's notification panel.
                    if (!wasCompleted && m_Missions[i].IsCompleted)
                    {
                        NotificationPanel panel = FindObjectOfType<NotificationPanel>();
                        if (panel != null)
                        {
                            panel.AddNotification(m_Missions[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Offers a mission in each empty slot whose timer is done, once the FTUX has unlocked the missions.
        /// </summary>
        private void RefreshMissions()
        {
            if (!SingletonComponent<FTUXManager>.Instance.AreMissionsUnlocked)
            {
                return;
            }

            for (int i = 0; i < MISSION_COUNT; i++)
            {
                if (m_Missions[i] == null && TimeUntilTimerIsDone(i).TotalSeconds <= 0)
                {
                    OfferMission(i);
                }
            }
        }

        /// <summary>
        /// Puts the next onboarding mission in the slot, or else a random mission of the config that is not already
        /// offered and that takes part in the selection. The slot stays empty when there is none.
        /// </summary>
        private void OfferMission(int index)
        {
            FTUXManager ftuxManager = SingletonComponent<FTUXManager>.Instance;
            int bossIndex = Mathf.Max(0, Singleton<BossDataManager>.Instance.UpdateDifficultyLevel() - 1);
            BaseMission mission = null;

            if (ftuxManager.HasOnboardingMissions)
            {
                mission = BaseMission.InstantiateMission(ftuxManager.DequeueNextOnboardingMission, index, 0, bossIndex);
            }
            else
            {
                int tier = PickTier();
                List<MissionData> candidates = new List<MissionData>(m_Config.Data.Missions);
                candidates.RemoveAll(IsOffered);

                while (mission == null && candidates.Count > 0)
                {
                    int pick = m_Random.Range(0, candidates.Count);
                    BaseMission candidate = BaseMission.InstantiateMission(candidates[pick], index, tier, bossIndex);
                    if (candidate.IsIncludedInMissionSelection)
                    {
                        mission = candidate;
                    }

                    candidates.RemoveAt(pick);
                }
            }

            if (mission != null)
            {
                m_Missions[index] = mission;
                SaveManager.Instance.Save(string.Format(CURRENT_MISSION_KEY_SAVE_KEY, index), mission.ConfigData.Key);
                SaveManager.Instance.Save(string.Format(CURRENT_MISSION_TIER_SAVE_KEY, index), mission.CurrentTier);
                SaveManager.Instance.Save(string.Format(CURRENT_MISSION_BOSS_INDEX_SAVE_KEY, index), mission.CurrentBossIndex);
            }
        }

        private bool IsOffered(MissionData data)
        {
            for (int i = 0; i < MISSION_COUNT; i++)
            {
                if (m_Missions[i] != null && m_Missions[i].ConfigData.Key == data.Key)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// A tier drawn with the config's tier weights.
        /// </summary>
        private int PickTier()
        {
            List<int> weights = m_Config.Data.UnlockProbabilityTiers;
            int total = 0;
            for (int i = 0; i < weights.Count; i++)
            {
                total += weights[i];
            }

            if (total <= 0)
            {
                return 0;
            }

            int roll = m_Random.Range(0, total);
            for (int i = 0; i < weights.Count; i++)
            {
                if (roll < weights[i])
                {
                    return i;
                }

                roll -= weights[i];
            }

            return 0;
        }

        private void GiveReward(BaseMission mission)
        {
            string location = string.Format(REWARD_LOCATION_FORMAT, BaseMission.CleanMissionKey(mission.ConfigData.Key));
            switch (mission.RewardCurrency)
            {
                case eCurrencies.HARD_CURRENCY:
                    PlayerFunds.GiveCurrency<HardCurrency>(location, mission.Reward);
                    break;
                case eCurrencies.FUEL:
                    PlayerFunds.GiveCurrency<Fuel>(location, mission.Reward);
                    break;
                default:
                    PlayerFunds.GiveCurrency<SoftCurrency>(location, mission.Reward);
                    break;
            }
        }

        private void ClearMission(int index)
        {
            m_Missions[index] = null;
            SaveManager.Instance.Remove(string.Format(CURRENT_MISSION_KEY_SAVE_KEY, index));
            SaveManager.Instance.Remove(string.Format(CURRENT_MISSION_TIER_SAVE_KEY, index));
            SaveManager.Instance.Remove(string.Format(CURRENT_MISSION_BOSS_INDEX_SAVE_KEY, index));
        }

        private void SetTimer(int index, DateTime time)
        {
            m_Timers[index] = time;
            SaveManager.Instance.Save(string.Format(MISSION_TIMER_SAVE_KEY, index), time.ToBinary().ToString());
        }

        /// <summary>
        /// Reads the saved missions and timers of the slots.
        /// </summary>
        private void LoadMissions()
        {
            for (int i = 0; i < MISSION_COUNT; i++)
            {
                string timer = SaveManager.Instance.Load(string.Format(MISSION_TIMER_SAVE_KEY, i), null);
                m_Timers[i] = string.IsNullOrEmpty(timer) ? DateTime.MinValue : DateTime.FromBinary(long.Parse(timer));

                string key = SaveManager.Instance.Load(string.Format(CURRENT_MISSION_KEY_SAVE_KEY, i), null);
                MissionData data = string.IsNullOrEmpty(key) ? null : FindMissionData(key);
                if (data != null)
                {
                    int tier = SaveManager.Instance.Load(string.Format(CURRENT_MISSION_TIER_SAVE_KEY, i), 0);
                    int bossIndex = SaveManager.Instance.Load(string.Format(CURRENT_MISSION_BOSS_INDEX_SAVE_KEY, i), 0);
                    m_Missions[i] = BaseMission.InstantiateMission(data, i, tier, bossIndex);
                }
            }
        }

        /// <summary>
        /// The config of a saved mission key: an onboarding mission's key ends with the FTUX mark.
        /// </summary>
        private MissionData FindMissionData(string key)
        {
            List<MissionData> missions = key.EndsWith(FTUXManager.FTUX_MISSION_KEY) ?
                SingletonComponent<FTUXManager>.Instance.GetMissionData : m_Config.Data.Missions;

            return missions.Find(x => x.Key == key);
        }

        #endregion
    }
}
