using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's saved values, kept in PlayerPrefs: ints, bools (as 0/1) and strings by key, and the typed FTUX
/// and progress flags. Cloud and encrypted keys are only remembered: there is no cloud save here and no
/// encryption beyond what PlayerPrefs itself gives.
/// </summary>
public class SaveManager : Singleton<SaveManager>
{
    #region Keys

    private const string FTUX_FIRST_LAUNCH_KEY = "FTUX_FIRST_LAUNCH";
    private const string FTUX_HAS_SEEN_NARRATIVE_KEY = "FTUX_HAS_SEEN_NARRATIVE";
    private const string FTUX_HAS_USED_FREE_CONTINUE_KEY = "FTUX_HAS_USED_FREE_CONTINUE";
    private const string FTUX_HAS_SEEN_BOSS_LEADERBOARD_KEY = "FTUX_HAS_SEEN_BOSS_LEADERBOARD";
    private const string FTUX_HAS_RECEIVED_SECOND_CHAR_CURRENCY_KEY = "FTUX_HAS_RECEIVED_SECOND_CHAR_CURRENCY";
    private const string FTUX_STARTED_TELEMETRY_SENT_KEY = "FTUX_STARTED_TELEMETRY_SENT";
    private const string FTUX_REACHED_MEGATRON_KEY = "FTUX_REACHED_MEGATRON";
    private const string HAS_BEEN_TO_EVENT_SCREEN_KEY = "HAS_BEEN_TO_EVENT_SCREEN";
    private const string TRIED_TO_SHOW_REWARDED_AD_KEY = "TRIED_TO_SHOW_REWARDED_AD";

    private const string FTUX_PHASE_STATUS_KEY = "FTUX_PHASE_STATUS";
    private const string ONBOARDING_STATE_STATUS_KEY = "ONBOARDING_STATE_STATUS";
    private const string SINGLE_SPAWN_SEGMENT_CLEARED_KEY = "SINGLE_SPAWN_SEGMENT_CLEARED";
    private const string FTUX_ONBOARDING_MISSION_COMPLETED_KEY = "FTUX_ONBOARDING_MISSION_COMPLETED";
    private const string PREVIOUS_START_BIOME_KEY = "PREVIOUS_START_BIOME";
    private const string LAST_SEEN_BIOME_KEY = "LAST_SEEN_BIOME";

    #endregion

    private readonly Dictionary<string, bool> m_CloudKeys = new Dictionary<string, bool>();
    private readonly HashSet<string> m_EncryptedKeys = new HashSet<string>();

    #region FTUX and progress flags

    public bool FTUXFirstLaunch
    {
        get { return Load(FTUX_FIRST_LAUNCH_KEY, true); }
        set { Save(FTUX_FIRST_LAUNCH_KEY, value); }
    }

    public bool FTUXHasSeenNarrative
    {
        get { return Load(FTUX_HAS_SEEN_NARRATIVE_KEY, false); }
        set { Save(FTUX_HAS_SEEN_NARRATIVE_KEY, value); }
    }

    public bool FTUXHasUsedFreeContinue
    {
        get { return Load(FTUX_HAS_USED_FREE_CONTINUE_KEY, false); }
        set { Save(FTUX_HAS_USED_FREE_CONTINUE_KEY, value); }
    }

    public bool FTUXHasSeenBossLeaderboard
    {
        get { return Load(FTUX_HAS_SEEN_BOSS_LEADERBOARD_KEY, false); }
        set { Save(FTUX_HAS_SEEN_BOSS_LEADERBOARD_KEY, value); }
    }

    public bool FTUXhasReceivedSecondCharCurrency
    {
        get { return Load(FTUX_HAS_RECEIVED_SECOND_CHAR_CURRENCY_KEY, false); }
        set { Save(FTUX_HAS_RECEIVED_SECOND_CHAR_CURRENCY_KEY, value); }
    }

    public bool FTUXStartedTelemetrySent
    {
        get { return Load(FTUX_STARTED_TELEMETRY_SENT_KEY, false); }
        set { Save(FTUX_STARTED_TELEMETRY_SENT_KEY, value); }
    }

    public bool FTUXReachedMegatron
    {
        get { return Load(FTUX_REACHED_MEGATRON_KEY, false); }
        set { Save(FTUX_REACHED_MEGATRON_KEY, value); }
    }

    public bool HasBeenToEventScreen
    {
        get { return Load(HAS_BEEN_TO_EVENT_SCREEN_KEY, false); }
        set { Save(HAS_BEEN_TO_EVENT_SCREEN_KEY, value); }
    }

    public bool TriedToShowRewardedAd
    {
        get { return Load(TRIED_TO_SHOW_REWARDED_AD_KEY, false); }
        set { Save(TRIED_TO_SHOW_REWARDED_AD_KEY, value); }
    }

    public string FTUXPhaseStatus
    {
        get { return Load(FTUX_PHASE_STATUS_KEY, string.Empty); }
        set { Save(FTUX_PHASE_STATUS_KEY, value); }
    }

    public string OnboardingStateStatus
    {
        get { return Load(ONBOARDING_STATE_STATUS_KEY, string.Empty); }
        set { Save(ONBOARDING_STATE_STATUS_KEY, value); }
    }

    public string SingleSpawnSegmentCleared
    {
        get { return Load(SINGLE_SPAWN_SEGMENT_CLEARED_KEY, string.Empty); }
        set { Save(SINGLE_SPAWN_SEGMENT_CLEARED_KEY, value); }
    }

    public string FTUXOnboardingMissionCompleted
    {
        get { return Load(FTUX_ONBOARDING_MISSION_COMPLETED_KEY, string.Empty); }
        set { Save(FTUX_ONBOARDING_MISSION_COMPLETED_KEY, value); }
    }

    public string PreviousStartBiome
    {
        get { return Load(PREVIOUS_START_BIOME_KEY, string.Empty); }
        set { Save(PREVIOUS_START_BIOME_KEY, value); }
    }

    public string LastSeenBiome
    {
        get { return Load(LAST_SEEN_BIOME_KEY, string.Empty); }
        set { Save(LAST_SEEN_BIOME_KEY, value); }
    }

    #endregion

    #region Load

    /// <summary>
    /// The saved int, bool or string under the key, or <paramref name="def"/> when nothing is saved there.
    /// </summary>
    public T Load<T>(string key, T def)
    {
        object value;

        if (typeof(T) == typeof(int))
        {
            value = PlayerPrefs.GetInt(key, (int)(object)def);
        }
        else if (typeof(T) == typeof(bool))
        {
            value = PlayerPrefs.GetInt(key, (bool)(object)def ? 1 : 0) != 0;
        }
        else
        {
            value = Load(key, (string)(object)def);
        }

        return (T)value;
    }

    /// <summary>
    /// The saved string under the key, or <paramref name="def"/> (which may be null) when nothing is saved there.
    /// </summary>
    public string Load(string key, string def)
    {
        return PlayerPrefs.GetString(key, def);
    }

    public bool ContainsKey(string key)
    {
        return PlayerPrefs.HasKey(key);
    }

    #endregion

    #region Save

    public void Save(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
    }

    public void Save(string key, bool value)
    {
        PlayerPrefs.SetInt(key, value ? 1 : 0);
    }

    public void Save(string key, string value)
    {
        PlayerPrefs.SetString(key, value);
    }

    /// <summary>
    /// Writes the saved values to storage now.
    /// </summary>
    public void Save()
    {
        PlayerPrefs.Save();
    }

    public void Remove(string key)
    {
        PlayerPrefs.DeleteKey(key);
    }

    /// <summary>
    /// Marks a key as synced to the cloud save, with its sync flag. There is no cloud save here: the key and its
    /// flag are only remembered.
    /// </summary>
    public void AddCloudKey(string key, bool cloudFlag)
    {
        m_CloudKeys[key] = cloudFlag;
    }

    /// <summary>
    /// Marks a key as encrypted. No encryption is done beyond what PlayerPrefs gives: the key is only remembered.
    /// </summary>
    public void AddEncryptedKey(string key)
    {
        m_EncryptedKeys.Add(key);
    }

    #endregion
}
