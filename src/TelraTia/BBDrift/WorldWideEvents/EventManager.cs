/*
 * Runs one time-limited scoring event at a time and keeps a player's progress and crate rewards
 * for it. Event definitions keyed by DataID and a list of date windows come from two dynamic
 * configs. QueueNextEvent picks the earliest active window that was not the last one archived.
 * During a game scene, score events count hits on the event's target objects and advance tiers.
 * When an event ends, its tier and collected tier move into the "previous" fields so its rewards
 * can still be claimed. OnNewEventRevealed clears them, and all progress is written through
 * SaveManager.
 */
namespace TelraTia.BBDrift.WorldWideEvents
{
    using Crate;
    using BragFramework.Singletons;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using TelraTia.Configurations;
    using TelraTia.SeededRandom;
    using GameEvents;
    using FTUX;

    public class EventManager : Singleton<EventManager>
    {
        /// <summary>
        /// Returned by CurrentEventType; GENERIC is also the fallback when no event date is
        /// selected.
        /// </summary>
        public enum eEventType
        {
            GENERIC,
            SEASONAL,
        }

        //----- Constants
        private const string PLAYER_CURRENT_SCORE_KEY = "EVENTS_PlayerCurrentScore";
        /// <summary>
        /// SaveManager keys. Of these, only the instance ID, last rewarded, score and tier keys are
        /// registered as encrypted in AddEncryptedKeys.
        /// </summary>
        private const string PLAYER_CURRENT_TIER_KEY = "EVENTS_PlayerCurrentTier";
        private const string EVENTS_INSTANCE_ID_KEY = "EVENTS_InstanceID";
        private const string LAST_REWARDED_EVENT_KEY = "EVENTS_LastRewardedEvent";
        private const string PLAYER_PREV_TIER_KEY = "EVENTS_PlayerPrevTier";
        private const string PREV_EVENT_INSTANCE_ID_KEY = "EVENTS_PrevInstanceID";
        private const string HAS_NEW_EVENT_TO_REVEAL_KEY = "EVENTS_HasNewEventToReveal";
        private const string PLAYER_LAST_COLLECTED_TIER_KEY = "EVENTS_LastCollectedTier";
        private const string PLAYER_PREVIOUS_LAST_COLLECTED_TIER_KEY = "EVENTS_PreviousLastCollectedTier";

        /// <summary>
        /// Bounds that AddRewards clamps each tier's configured reward to. For example, a hard
        /// currency reward of 5000 becomes 1000, and a negative soft currency reward becomes 0.
        /// </summary>
        private const int MIN_SOFT_CURRENCY_REWARD = 0;
        private const int MAX_SOFT_CURRENCY_REWARD = 1000000;

        private const int MIN_HARD_CURRENCY_REWARD = 0;
        private const int MAX_HARD_CURRENCY_REWARD = 1000;

        private const int MIN_FUEL_REWARD = 0;
        private const int MAX_FUEL_REWARD = 100;

        /// <summary>
        /// Patterns used by FormatTime, which picks one by the largest non-zero unit.
        /// </summary>
        private const string DAYS_STRING_FORMAT = "{0}d {1}h";
        private const string HOURS_STRING_FORMAT = "{0}h {1}m";
        private const string MINUTES_STRING_FORMAT = "{0}:{1}";


        //----- Member Data
        private Dictionary<int, EventData> m_ServerEventDatas = new Dictionary<int, EventData>();
        
        /// <summary>
        /// Sorted by StartDate in OnDateConfigUpdated, so Find in QueueNextEvent and the loop in
        /// GetSecondsToNextEvent meet the earliest window first. This list and the event data
        /// dictionary are replaced only when their config delivers a non-empty collection; an empty
        /// update keeps the previous contents.
        /// </summary>
        private List<EventDate> m_ServerDates = new List<EventDate>();

        private EventConfig m_Config;
        private EventDateConfig m_DateConfig;

        /// <summary>
        /// A null value means no event is selected, and most getters return an empty or -1 value in
        /// that case. The instance ID is persisted so the date can be found again after the date
        /// config reloads.
        /// </summary>
        private EventDate m_CurrentEventDate;
        private int m_CurrentEventInstanceID;
        private bool m_HasInternet;
        /// <summary>
        /// Despite its name, this holds the instance ID of the last event archived by
        /// QueueNextEvent. That window is skipped when choosing the next event, even while its
        /// dates are still active.
        /// </summary>
        private int m_LastRewardedEventHash;
        
        /// <summary>
        /// Index of the next tier to reach, which is also the number of tiers already completed; -1
        /// when no event is loaded. The score counts matching hits toward that tier and is reset to
        /// 0 each time a tier is completed.
        /// </summary>
        private int m_CurrentTier;
        private int m_CurrentScore;
        private bool m_HasNewEventToReveal;

        /// <summary>
        /// Snapshot of the ended event that still has claimable rewards. An instance ID of 0 means
        /// there is none.
        /// </summary>
        private int m_PreviousEventInstanceID;
        private int m_PreviousEventTier;
        private int m_PreviousEventLastCollectedTier;

        /// <summary>
        /// Number of tiers of the current event whose crates have already been handed out; tiers
        /// from this index up to CurrentTier - 1 are pending.
        /// </summary>
        private int m_LastCollectedTier;

        private NotificationPanel m_NotificationPanel;

        /// <summary>
        /// x is the score and y is the requirement of the tier being played; both are -1 when the
        /// tier index is outside the event's tiers.
        /// </summary>
        private Vector2Int m_CurrentRunProgress = Vector2Int.zero;

        private DeviceTimeValidator m_DeviceTimeValidator;




        //----- Interface

        private DateTime CurrentTime
        {
            get
            {
                // Event windows are compared against the validated time converted to local time.
                DateTime now = ValidatedTimeHelper.CurrentTime;
                now = now.ToLocalTime();
                return now;
            }
        }

        private EventData CurrentEventData
        {
            get
            {
                if (m_CurrentEventDate == null)
                {
                    return null;
                }
                else
                {
                    // Unlike PreviousEventData, there is no ContainsKey check here, so the
                    // selected date's DataID must exist in the event data dictionary.
                    return m_ServerEventDatas[m_CurrentEventDate.DataID];
                }
            }
        }

        private EventData PreviousEventData
        {
            get
            {
                // Returns null when there is no previous event, when its date window is no longer
                // in the server list, or when its data ID is unknown.
                if (m_PreviousEventInstanceID == 0)
                {
                    return null;
                }
                else
                {
                    var prevEventDate = m_ServerDates.Find(x => x.InstanceID == m_PreviousEventInstanceID);
                    if (prevEventDate == null)
                    {
                        return null;
                    }

                    if (!m_ServerEventDatas.ContainsKey(prevEventDate.DataID))
                    {
                        return null;
                    }

                    return m_ServerEventDatas[prevEventDate.DataID];
                }
            }
        }

        public bool HasPreviousEvent
        {
            // While this is true, the reward members (LastCollectedTier, NumPendingRewards,
            // GetPendingRewards, OnCratesAwarded) all work on the previous event instead of the
            // current one.
            get { return m_PreviousEventInstanceID != 0; }
        }

        public bool HasCurrentEvent
        {
            get
            {
                // Events stay hidden until the FTUX unlocks them, even if a saved date is still
                // selected.
                if (!FTUXManager.Instance.AreEventsUnlocked)
                {
                    return false;
                }

                if (m_CurrentEventDate == null)
                {
                    return false;
                }
                else
                {
                    // A selected date counts only while the current time lies inside it. Once
                    // EndDate passes, this turns false, and RefreshCurrentEventState then archives
                    // the event.
                    return IsCurrentlyActive(m_CurrentEventDate, CurrentTime);
                }
            }
        }

        public int LastCollectedTier
        {
            get
            {
                // Follows the same previous-first choice as NumPendingRewards, so both describe
                // the same event.
                if (HasPreviousEvent)
                {
                    return m_PreviousEventLastCollectedTier;
                }
                else
                {
                    return m_LastCollectedTier;
                }
            }
        }

        public eEventType CurrentEventType
        {
            get
            {
                if (m_CurrentEventDate == null)
                {
                    return eEventType.GENERIC;
                }
                else
                {
                    return CurrentEventData.EventType;
                }
            }
        }

        public string CurrentEventName
        {
            get
            {
                if (m_CurrentEventDate == null)
                {
                    return string.Empty;
                }
                else
                {
                    return LocalizationManager.Instance.GetLocalizedString(CurrentEventData.EventName);
                }
            }
        }

        public string CurrentEventDescription1
        {
            get
            {
                if (m_CurrentEventDate == null)
                {
                    return string.Empty;
                }
                else
                {
                    return LocalizationManager.Instance.GetLocalizedString(CurrentEventData.EventDescription1);
                }
            }
        }

        public string CurrentEventDescription2
        {
            get
            {
                if (m_CurrentEventDate == null)
                {
                    return string.Empty;
                }
                else
                {
                    return LocalizationManager.Instance.GetLocalizedString(CurrentEventData.EventDescription2);
                }
            }
        }

        public TimeSpan TimeLeft
        {
            get
            {
                if (m_CurrentEventDate == null)
                {
                    return new TimeSpan();
                }
                else
                {
                    // This value becomes negative once the end date has passed, as long as the
                    // date is still selected.
                    return m_CurrentEventDate.EndDate - CurrentTime;
                }
            }
        }

        public int CurrentScore
        {
            get
            {
                if (m_CurrentEventDate == null)
                {
                    return -1;
                }
                else
                {
                    return m_CurrentScore;
                }
            }
        }

        public int CurrentRequirement
        {
            get
            {
                // Returns -1 after the final tier is completed, because m_CurrentTier then equals
                // the tier count.
                if (m_CurrentEventDate == null || m_CurrentTier >= CurrentEventData.Tiers.Length)
                {
                    return -1;
                }
                else
                {
                    return CurrentEventData.Tiers[m_CurrentTier].ScoreRequirement;
                }
            }
        }

        public int CurrentTier
        {
            get
            {
                if (m_CurrentEventDate == null)
                {
                    return -1;
                }
                else
                {
                    return m_CurrentTier;
                }
            }
        }

        public int PreviousTier
        {
            get
            {
                return m_PreviousEventTier;
            }
        }

        public Vector2Int CurrentTierProgress
        {
            get
            {
                return m_CurrentRunProgress;
            }
        }


        public string CurrentRequirementDescription
        {
            get
            {
                if (m_CurrentEventDate == null)
                {
                    return string.Empty;
                }
                else
                {
                    return LocalizationManager.Instance.GetLocalizedString(CurrentEventData.RequirementDescription);
                }
            }
        }

        public string CurrentIconBackground
        {
            get
            {
                if (m_CurrentEventDate == null)
                {
                    return string.Empty;
                }
                else
                {
                    return CurrentEventData.IconBackground;
                }
            }
        }

        public string CurrentIconForeground
        {
            get
            {
                if (m_CurrentEventDate == null)
                {
                    return string.Empty;
                }
                else
                {
                    return CurrentEventData.IconForeground;
                }
            }
        }

        public int NumPendingRewards
        {
            get
            {
                if (HasPreviousEvent)
                {
                    // Example: previous tier 3 with 1 tier collected gives 2 pending. Max(0, …)
                    // turns the saved default tier of -1 into 0.
                    return Mathf.Max(0, m_PreviousEventTier) - m_PreviousEventLastCollectedTier;
                }
                else
                {
                    return Mathf.Max(0, CurrentTier) - m_LastCollectedTier;
                }
            }
        }

        public bool HasNewEvent
        {
            get
            {
                // The saved reveal flag only matters while an event is actually active.
                return m_HasNewEventToReveal && HasCurrentEvent;
            }
        }




        //------ Previous Event Interface

        public string PreviousEventName
        {
            get
            {
                if (PreviousEventData == null)
                {
                    return string.Empty;
                }
                else
                {
                    return LocalizationManager.Instance.GetLocalizedString(PreviousEventData.EventName);
                }
            }
        }

        public string PreviousEventDescription1
        {
            get
            {
                if (PreviousEventData == null)
                {
                    return string.Empty;
                }
                else
                {
                    return LocalizationManager.Instance.GetLocalizedString(PreviousEventData.EventDescription1);
                }
            }
        }

        public string PreviousEventDescription2
        {
            get
            {
                if(PreviousEventData == null)
                {
                    return string.Empty;
                }
                else
                {
                    return LocalizationManager.Instance.GetLocalizedString(PreviousEventData.EventDescription2);
                }
            }
        }

        public string PreviousEventRequirementDescription
        {
            get
            {
                if (PreviousEventData == null)
                {
                    return string.Empty;
                }
                else
                {
                    return LocalizationManager.Instance.GetLocalizedString(PreviousEventData.RequirementDescription);
                }
            }
        }

        public string PreviousIconBackground
        {
            get
            {
                if (PreviousEventData == null)
                {
                    return string.Empty;
                }
                else
                {
                    return PreviousEventData.IconBackground;
                }
            }
        }

        public string PreviousIconForeground
        {
            get
            {
                if (PreviousEventData == null)
                {
                    return string.Empty;
                }
                else
                {
                    return PreviousEventData.IconForeground;
                }
            }
        }




        //------ Interface

        public void CheckForTimeCheat()
        {
            // Detected changes come back through OnDeviceTimeModified, which reports them to
            // telemetry.
            m_DeviceTimeValidator.OnCharacterSelectLoaded();
        }

        public void RefreshCurrentEventState()
        {
            // When the selected window has ended or none is selected, this archives the old event
            // (if any) and tries to select a new one.
            if (!this.HasCurrentEvent)
            {
                this.QueueNextEvent();
            }
        }

        /// <summary>
        /// Marks every pending crate as collected for the same event that GetPendingRewards chose,
        /// using the same HasPreviousEvent branch. All three tier values are saved whichever branch
        /// ran.
        /// </summary>
        public void OnCratesAwarded()
        {
            if (CurrentEventData != null)
            {
                Telemetry.Event_CrateEarned(CurrentEventData.EventName);
            }

            if (HasPreviousEvent)
            {
                // Collecting all previous tiers sets the collected count equal to the tier
                // reached, which makes NumPendingRewards 0.
                m_PreviousEventLastCollectedTier = m_PreviousEventTier;
            }
            else
            {
                m_LastCollectedTier = CurrentTier;
            }

            SaveManager.Instance.Save(PLAYER_PREV_TIER_KEY, m_PreviousEventTier);
            SaveManager.Instance.Save(PLAYER_LAST_COLLECTED_TIER_KEY, m_LastCollectedTier);
            SaveManager.Instance.Save(PLAYER_PREVIOUS_LAST_COLLECTED_TIER_KEY, m_PreviousEventLastCollectedTier);
        }

        /// <summary>
        /// Drops the previous event entirely, so reward queries move to the current event. The
        /// current event's collected count also starts again from 0.
        /// </summary>
        public void OnNewEventRevealed()
        {
            m_PreviousEventLastCollectedTier = 0;
            m_PreviousEventTier = 0;
            m_PreviousEventInstanceID = 0;
            m_HasNewEventToReveal = false;
            m_LastCollectedTier = 0;

            SaveManager.Instance.Save(PLAYER_LAST_COLLECTED_TIER_KEY, m_LastCollectedTier);
            SaveManager.Instance.Save(HAS_NEW_EVENT_TO_REVEAL_KEY, m_HasNewEventToReveal);
            SaveManager.Instance.Save(PREV_EVENT_INSTANCE_ID_KEY, m_PreviousEventInstanceID);
            SaveManager.Instance.Save(PLAYER_PREV_TIER_KEY, m_PreviousEventTier);
            SaveManager.Instance.Save(PLAYER_PREVIOUS_LAST_COLLECTED_TIER_KEY, m_PreviousEventLastCollectedTier);
        }

        /// <summary>
        /// The score handler is subscribed only while an event is active. OnExitGameScene removes
        /// it under the same condition.
        /// </summary>
        public void OnEnterGameScene(NotificationPanel notificationPanel)
        {
            m_NotificationPanel = notificationPanel;
            if (HasCurrentEvent)
            {
                GameEventDispatcher.AddEventHandler<Score.ScoreEvent>(OnScoreEvent);
                // Tier -1 (no saved progress) and a tier past the last one (all tiers done) both
                // show as -1/-1.
                if (m_CurrentTier < 0 || m_CurrentTier >= this.CurrentEventData.Tiers.Length)
                {
                    m_CurrentRunProgress.x = -1;
                    m_CurrentRunProgress.y = -1;
                }
                else
                {
                    m_CurrentRunProgress.x = m_CurrentScore;
                    m_CurrentRunProgress.y = this.CurrentEventData.Tiers[m_CurrentTier].ScoreRequirement;
                }
            }
        }

        /// <summary>
        /// Saves the score reached in the scene; SaveCurrentHighScore itself saves only while the
        /// event is active.
        /// </summary>
        public void OnExitGameScene()
        {
            m_NotificationPanel = null;

            if (HasCurrentEvent)
            {
                GameEventDispatcher.RemoveEventHandler<Score.ScoreEvent>(OnScoreEvent);
                SaveCurrentHighScore();
            }
        }

        public void OnEnterPauseMenu()
        {
            // Saves progress when the game is paused, not only on scene exit.
            SaveCurrentHighScore();
        }



        //------ Utility

        public static string FormatTime(float totalSeconds)
        {
            // Examples: 90061 seconds gives "1d 1h", 3725 seconds gives "01h 02m", and 125 seconds
            // gives "02:05". Hours are not zero-padded in the days format.
            TimeSpan t = TimeSpan.FromSeconds(totalSeconds);

            if (t.Days > 0)
            {
                return string.Format(DAYS_STRING_FORMAT, t.Days, t.Hours.ToString());
            }
            else if (t.Hours > 0)
            {
                return string.Format(HOURS_STRING_FORMAT, t.Hours.ToString("00"), t.Minutes.ToString("00"));
            }
            else
            {
                return string.Format(MINUTES_STRING_FORMAT, t.Minutes.ToString("00"), t.Seconds.ToString("00"));
            }
        }

        /// <summary>
        /// Appends one reward, visual and tier index per claimable tier to the caller's lists; it
        /// never clears them. The previous event takes priority over the current one.
        /// </summary>
        public void GetPendingRewards(ref List<CrateConfig.sRewardInfo> rewards, ref List<CrateConfig.VisualType> visuals, ref List<int> crateTiers)
        {
            if (HasPreviousEvent)
            {
                // A tier of 0 or the default -1 means nothing was reached.
                if (m_PreviousEventTier <= 0)
                {
                    return;
                }

                var prevEventDate = m_ServerDates.Find(x => x.InstanceID == m_PreviousEventInstanceID);
                if (prevEventDate == null)
                {
                    return;
                }
                EventData prevEventData = m_ServerEventDatas[prevEventDate.DataID];

                if (prevEventData == null)
                {
                    return;
                }

                // Example: previous tier 3, collected 1 and 3 tiers in total gives AddRewards a
                // range of 1 to 2 with the last-reward flag set, so tiers 1 and 2 are added.
                if (m_PreviousEventTier > m_PreviousEventLastCollectedTier)
                {
                    AddRewards(
                        this.PreviousEventData,
                        m_PreviousEventTier == PreviousEventData.Tiers.Length,
                        m_PreviousEventLastCollectedTier,
                        m_PreviousEventTier - 1,
                        ref rewards,
                        ref visuals,
                        ref crateTiers);
                }
            }
            else
            {
                // For the current event, only an active event with completed but uncollected tiers
                // yields rewards.
                if (HasCurrentEvent &&
                    CurrentTier > m_LastCollectedTier)
                {
                    AddRewards(
                        this.CurrentEventData,
                        CurrentTier == CurrentEventData.Tiers.Length,
                        m_LastCollectedTier,
                        CurrentTier - 1,
                        ref rewards,
                        ref visuals,
                        ref crateTiers);
                }
            }
        }

        public List<int> GetTierScoreRequirements()
        {
            // Null rather than an empty list when no event is selected.
            if (m_CurrentEventDate == null)
            {
                return null;
            }

            List<int> reqs = new List<int>();

            // Requirements are listed in tier order, so index i is the score needed to finish tier
            // i.
            for (int i = 0; i < CurrentEventData.Tiers.Length; ++i)
            {
                reqs.Add(CurrentEventData.Tiers[i].ScoreRequirement);
            }

            return reqs;
        }

        public List<int> GetPreviousTierScoreRequirements()
        {
            if (PreviousEventData == null)
            {
                return null;
            }

            EventData prevData = PreviousEventData;

            List<int> reqs = new List<int>();

            for (int i = 0; i < prevData.Tiers.Length; ++i)
            {
                reqs.Add(prevData.Tiers[i].ScoreRequirement);
            }

            return reqs;
        }

        public string[] GetCurrentTargets()
        {
            if (m_CurrentEventDate == null)
            {
                return null;
            }

            return CurrentEventData.EventTargets;
        }

        public string[] GetCurrentTargetsWithVariety(TelraTia.SeededRandom.Random randomNumberGenerator)
        {
            if (m_CurrentEventDate == null)
            {
                return null;
            }

            // Example: with VarietyPercent 0.2, a roll of 0.5 returns the event targets and a roll
            // of 0.1 returns the config's variety objects. Rolls up to VarietyPercent pick the
            // variety objects.
            var roll = randomNumberGenerator.Range(0, 1f);
            if (roll > m_Config.VarietyPercent)
            {
                return CurrentEventData.EventTargets;
            }

            return m_Config.VarietyObjects;
        }

        public int GetSecondsToNextEvent()
        {
            // Relies on the start-date sort: the first window starting in the future is the
            // nearest one. Returns -1 if there is none, and truncates to whole seconds.
            DateTime currentTime = CurrentTime;
            for (int i = 0; i < m_ServerDates.Count; i++)
            {
                if (m_ServerDates[i].StartDate > currentTime)
                {
                    return (int)(m_ServerDates[i].StartDate - currentTime).TotalSeconds;
                }
            }

            return -1;
        }



        //----- Initialization

        protected override void Initialize()
        {
            // Saved state is loaded before either config loads, so any date update can match
            // against the saved current instance ID.
            base.Initialize();

            m_HasInternet = BudgeInternetReachability.Instance.IsInternetReachable;

            AddEncryptedKeys();

            LoadSavedEventData();

            m_LastRewardedEventHash = SaveManager.Instance.Load(LAST_REWARDED_EVENT_KEY, 0);

            // The configs are created at runtime, and their Updated handlers are attached before
            // Load so that no update is missed.
            m_Config = ScriptableObject.CreateInstance<EventConfig>();
            m_Config.Updated += OnConfigUpdated;
            m_Config.Load();

            m_DateConfig = ScriptableObject.CreateInstance<EventDateConfig>();
            m_DateConfig.Updated += OnDateConfigUpdated;
            m_DateConfig.Load();

            // Runs with whatever dates are known at this point, and queues a new event if the
            // saved one is not active.
            RefreshCurrentEventState();

            BudgeInternetReachability.Instance.RegisterCallback(OnInternetStatusChanged);

            // The validator lives on its own new GameObject, created here.
            m_DeviceTimeValidator = new GameObject("DeviceTimeValidator").AddComponent<DeviceTimeValidator>();
            m_DeviceTimeValidator.OnDeviceTimeModified += OnDeviceTimeModified;
        }

        private void OnDeviceTimeModified()
        {
            Telemetry.Time_Cheat();
        }

        private void AddRewards(
            EventData eventData,
            bool hasCollectedLastReward,
            int lastCollectedTier,
            int targetTier,
            ref List<CrateConfig.sRewardInfo> rewards,
            ref List<CrateConfig.VisualType> visuals,
            ref List<int> crateTiers)
        {
            // Starts at the first uncollected tier and adds every tier up to targetTier. A tier
            // beyond targetTier is added only if it is the final tier and the caller's flag is
            // set.
            for (int i = lastCollectedTier; i < eventData.Tiers.Length; i++)
            {
                if (i <= targetTier || LastRewardUnlocked(eventData, i, hasCollectedLastReward))
                {
                    int hardCurrency = Mathf.Clamp(eventData.Tiers[i].HardCurrencyReward, MIN_HARD_CURRENCY_REWARD, MAX_HARD_CURRENCY_REWARD);
                    int softCurrency = Mathf.Clamp(eventData.Tiers[i].SoftCurrencyReward, MIN_SOFT_CURRENCY_REWARD, MAX_SOFT_CURRENCY_REWARD);
                    int fuel = Mathf.Clamp(eventData.Tiers[i].FuelReward, MIN_FUEL_REWARD, MAX_FUEL_REWARD);
                    CarUtilities.ePickup pickup = CarUtilities.ePickup.NONE;

                    // The tier's PickupUpgrade only decides whether a pickup is given; which
                    // pickup is chosen comes from BoostDataManager.
                    if (eventData.Tiers[i].PickupUpgrade != CarUtilities.ePickup.NONE)
                    {
                        pickup = BoostDataManager.Instance.PickUpgrade(CarUtilities.UPGRADABLE_PICKUPS);
                    }

                    rewards.Add(new CrateConfig.sRewardInfo(hardCurrency, softCurrency, fuel, pickup, CrateConfig.eCrateType.EVENT, 0, 0));
                    visuals.Add(CrateConfig.VisualType.EVENT);
                    crateTiers.Add(i);
                }
            }
        }

        private bool LastRewardUnlocked(EventData eventData, int tier, bool hasUnlockedFinalTier)
        {
            // True only for the last tier index, and only when the final tier has been unlocked.
            return tier == eventData.Tiers.Length - 1 && hasUnlockedFinalTier;
        }

        private void OnConfigUpdated(DynamicConfiguration config)
        {
            // Ignores updates from any other configuration instance. Event data is copied into a
            // new dictionary.
            if (config == m_Config)
            {
                if (m_Config.EventDatas != null &&
                    m_Config.EventDatas.Count > 0)
                {
                    m_ServerEventDatas = new Dictionary<int, EventData>(m_Config.EventDatas);
                }
            }
        }

        private void OnDateConfigUpdated(DynamicConfiguration config)
        {
            if (config == m_DateConfig)
            {
                if (m_DateConfig.EventDates != null &&
                    m_DateConfig.EventDates.Count > 0)
                {
                    // The list is copied before sorting, so the config's own list keeps its order.
                    m_ServerDates = new List<EventDate>(m_DateConfig.EventDates);
                    m_ServerDates.Sort((x, y) => x.StartDate.CompareTo(y.StartDate));

                    // Finds the saved event again by instance ID. If it is found, it is kept only
                    // if it is still active; otherwise a new event is chosen.
                    m_CurrentEventDate = m_ServerDates.Find(x => x.InstanceID == m_CurrentEventInstanceID);

                    if (m_CurrentEventDate != null)
                    {
                        RefreshCurrentEventState();
                    }
                    else
                    {
                        QueueNextEvent();
                    }
                }
            }
        }

        private void OnInternetStatusChanged(bool isReachable)
        {
            m_HasInternet = isReachable;
            // Regaining internet gives a chance to select an event, because QueueNextEvent
            // requires connectivity.
            if (m_HasInternet && !this.HasCurrentEvent)
            {
                this.QueueNextEvent();
            }
        }

        private void QueueNextEvent()
        {
            // Archives the outgoing event: its tier and collected count become the previous-event
            // values, and its instance ID is saved as last rewarded so it is not chosen again.
            if(m_CurrentEventDate != null)
            {
                // Reports tier 0 for the ending event to user property tracking.
                UserPropertyTracking.Instance.EventTierCompleted(CurrentEventData.EventName, 0);

                m_PreviousEventLastCollectedTier = m_LastCollectedTier;
                m_PreviousEventTier = m_CurrentTier;
                m_LastCollectedTier = 0;
                m_PreviousEventInstanceID = m_CurrentEventDate.InstanceID;
                m_LastRewardedEventHash = m_PreviousEventInstanceID;

                SaveManager.Instance.Save(PLAYER_PREV_TIER_KEY, m_PreviousEventTier);
                SaveManager.Instance.Save(PREV_EVENT_INSTANCE_ID_KEY, m_PreviousEventInstanceID);
                SaveManager.Instance.Save(LAST_REWARDED_EVENT_KEY, m_LastRewardedEventHash);
                SaveManager.Instance.Save(PLAYER_LAST_COLLECTED_TIER_KEY, m_LastCollectedTier);
                SaveManager.Instance.Save(PLAYER_PREVIOUS_LAST_COLLECTED_TIER_KEY, m_PreviousEventLastCollectedTier);
            }

            // Needs event data, connectivity and unlocked events. If any of these is missing, the
            // current progress is wiped.
            if (m_ServerEventDatas != null &&
                m_ServerEventDatas.Count > 0 &&
                m_HasInternet &&
                FTUXManager.Instance.AreEventsUnlocked)
            {
                var currentTime = CurrentTime;
                // The first match in start-date order that is active now and is not the event just
                // archived.
                m_CurrentEventDate = m_ServerDates.Find(x => IsCurrentlyActive(x, currentTime) && x.InstanceID != m_LastRewardedEventHash);

                if (m_CurrentEventDate != null)
                {
                    m_CurrentEventInstanceID = m_CurrentEventDate.InstanceID;

                    // A new event starts at tier 0 with score 0, replacing the -1 values meaning
                    // "no event".
                    m_CurrentScore = 0;
                    m_CurrentTier = 0;

                    Telemetry.Event_Started(CurrentEventData.EventName);
                    UserPropertyTracking.Instance.EventTierCompleted(CurrentEventData.EventName, m_CurrentTier);

                    // Flags the event for reveal and saves its score, tier, instance ID and flag.
                    m_HasNewEventToReveal = true;
                    SaveCurrentEventData();
                }
                else
                {
                    ClearSavedEventData();
                }
            }
            else
            {
                ClearSavedEventData();
            }
        }

        private bool IsCurrentlyActive(EventDate eventDate, DateTime currentTime)
        {
            // Both ends are inclusive, so an event is active at exactly its start and end times.
            return eventDate.StartDate <= currentTime && eventDate.EndDate >= currentTime;
        }





        //------ Save Data

        private void AddEncryptedKeys()
        {
            // Registers the four keys that AddEncryptedKeys lists as encrypted for SaveManager.
            SaveManager.Instance.AddEncryptedKey(EVENTS_INSTANCE_ID_KEY);
            SaveManager.Instance.AddEncryptedKey(LAST_REWARDED_EVENT_KEY);
            SaveManager.Instance.AddEncryptedKey(PLAYER_CURRENT_SCORE_KEY);
            SaveManager.Instance.AddEncryptedKey(PLAYER_CURRENT_TIER_KEY);
        }

        private void LoadSavedEventData()
        {
            // Default values when nothing is saved: score and tier -1 and instance IDs 0, which
            // mean no event, and previous tier -1, which NumPendingRewards clamps to 0.
            m_CurrentScore = SaveManager.Instance.Load(PLAYER_CURRENT_SCORE_KEY, -1);
            m_CurrentTier = SaveManager.Instance.Load(PLAYER_CURRENT_TIER_KEY, -1);
            m_CurrentEventInstanceID = SaveManager.Instance.Load(EVENTS_INSTANCE_ID_KEY, 0);
            m_PreviousEventInstanceID = SaveManager.Instance.Load(PREV_EVENT_INSTANCE_ID_KEY, 0);
            m_PreviousEventTier = SaveManager.Instance.Load(PLAYER_PREV_TIER_KEY, -1);
            m_LastCollectedTier = SaveManager.Instance.Load(PLAYER_LAST_COLLECTED_TIER_KEY, 0);
            m_PreviousEventLastCollectedTier = SaveManager.Instance.Load(PLAYER_PREVIOUS_LAST_COLLECTED_TIER_KEY, 0);
            m_HasNewEventToReveal = SaveManager.Instance.Load(HAS_NEW_EVENT_TO_REVEAL_KEY, false);
        }

        private void SaveCurrentHighScore()
        {
            // Writes only while the event is active, so an expired event's progress is not saved
            // over.
            if (HasCurrentEvent)
            {
                SaveManager.Instance.Save(PLAYER_CURRENT_SCORE_KEY, m_CurrentScore);
                SaveManager.Instance.Save(PLAYER_CURRENT_TIER_KEY, m_CurrentTier);
            }
        }

        private void SaveCurrentEventData()
        {
            // Without a selected date there is nothing to save; ClearSavedEventData handles that
            // state.
            if (m_CurrentEventDate == null)
            {
                return;
            }

            SaveCurrentHighScore();

            SaveManager.Instance.Save(EVENTS_INSTANCE_ID_KEY, m_CurrentEventInstanceID);
            SaveManager.Instance.Save(HAS_NEW_EVENT_TO_REVEAL_KEY, m_HasNewEventToReveal);
        }

        private void ClearSavedEventData()
        {
            // Resets memory to the "no event" values, writes those values, then removes the three
            // keys. After that the encrypted keys are registered again.
            m_CurrentScore = -1;
            m_CurrentTier = -1;
            m_CurrentEventInstanceID = 0;
            m_CurrentEventDate = null;
            m_HasNewEventToReveal = false;

            SaveManager.Instance.Save(PLAYER_CURRENT_SCORE_KEY, -1);
            SaveManager.Instance.Save(PLAYER_CURRENT_TIER_KEY, -1);
            SaveManager.Instance.Save(EVENTS_INSTANCE_ID_KEY, 0);
            SaveManager.Instance.Save(HAS_NEW_EVENT_TO_REVEAL_KEY, m_HasNewEventToReveal);

            SaveManager.Instance.Remove(PLAYER_CURRENT_SCORE_KEY);
            SaveManager.Instance.Remove(PLAYER_CURRENT_TIER_KEY);
            SaveManager.Instance.Remove(EVENTS_INSTANCE_ID_KEY);

            AddEncryptedKeys();
        }

        private void OnScoreEvent(Score.ScoreEvent scoreEvent)
        {
            // Hits are ignored without an event, before any progress exists, and after the final
            // tier.
            if (m_CurrentEventDate == null ||
                m_CurrentTier < 0 ||
                m_CurrentTier >= CurrentEventData.Tiers.Length)
            {
                return;
            }

            if (scoreEvent.Type == Score.ScoreController.eScoreType.ENTITY_HIT)
            {
                // Targets are matched by file name alone; for example, an object ID of
                // "Props/Cone.prefab" is compared as "Cone".
                var fileName = System.IO.Path.GetFileNameWithoutExtension(scoreEvent.ObjectID);

                for (int i = 0; i < CurrentEventData.EventTargets.Length; ++i)
                {
                    // Each hit counts at most once: the loop returns after the first matching
                    // target, even if names repeat.
                    if (CurrentEventData.EventTargets[i].CompareTo(fileName) == 0)
                    {
                        m_CurrentScore++;
                        m_CurrentRunProgress.x = m_CurrentScore;
                        if (m_CurrentScore >= CurrentEventData.Tiers[m_CurrentTier].ScoreRequirement)
                        {
                            if (m_NotificationPanel != null)
                            {
                                // The localized requirement description is used as a format
                                // string, with the reached score as {0}.
                                var notificationTitle = string.Format(LocalizationManager.Instance.GetLocalizedString(CurrentEventData.RequirementDescription), m_CurrentScore);
                                var notification = new Notification()
                                {
                                    Title = notificationTitle
                                };
                                m_NotificationPanel.AddNotification(notification);
                            }

                            // After a tier is completed, the handler is removed, so further hits
                            // in this scene do not count until OnEnterGameScene subscribes it
                            // again. The tier then advances, the score resets to 0 and both are
                            // saved.
                            GameEventDispatcher.RemoveEventHandler<Score.ScoreEvent>(OnScoreEvent);
                            m_CurrentTier++;
                            m_CurrentScore = 0;
                            SaveCurrentHighScore();

                            UserPropertyTracking.Instance.EventTierCompleted(CurrentEventData.EventName, m_CurrentTier);
                        }
                        return;
                    }
                }
            }
        }
    }
}
