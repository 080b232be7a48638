using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TelraTia.BBDrift.BossProgression;
using TelraTia.BBDrift.FTUX;
using UnityEngine;

/// <summary>
/// The boss progression: the bosses of the data file Resources/Configs/Bosses in difficulty order, the active
/// (or upcoming) boss, the defeated ones and the difficulty level they give.
/// </summary>
public class BossDataManager : Singleton<BossDataManager>
{
    public enum eBossSubType
    {
        CHOPPER,
        ATTACK_HELI,
        BLAST_OFF,
        SLIPSTREAM,
        SOUNDWAVE,
        MEGATRON_HELI,
        SEEKER_1,
        SEEKER_2,
        SEEKER_3,
        SEEKER_4,
        ONSLAUGHT,
        QUAKE,
        BRAWL,
        SKULLGRIN,
        SWINDLE,
        BLUDGEON,
        OVERLORD,
        BLITZWING,
        MEGATRON_TANK
    }

    /// <summary>
    /// The bosses data file.
    /// </summary>
    private class BossesFile
    {
        public float PickupsDropRate = 0f;
        public List<BossData> Bosses = new List<BossData>();
    }

    private const string BOSSES_RESOURCE_PATH = "Configs/Bosses";
    private const string LAST_DEFEATED_BOSS_KEY = "LastDefeatedBoss";

    private BossData[] m_Bosses;
    private int m_DifficultyLevel;

    /// <summary>
    /// The difficulty level of the progression as of the last <see cref="UpdateDifficultyLevel"/>.
    /// </summary>
    public int DifficultyLevel
    {
        get { return m_DifficultyLevel; }
    }

    /// <summary>
    /// The difficulty level of the last boss.
    /// </summary>
    public int FinalBossDifficulty
    {
        get { return m_Bosses.Length > 0 ? m_Bosses[m_Bosses.Length - 1].DifficultyLevel : 0; }
    }

    /// <summary>
    /// Whether a boss is active.
    /// </summary>
    public bool HasBoss
    {
        get { return GetActiveBoss() != null; }
    }

    /// <summary>
    /// The chance that a boss attack drops a pickup.
    /// </summary>
    public float PickupsDropRate { get; private set; }

    protected override void Initialize()
    {
        base.Initialize();

        TextAsset data = Resources.Load<TextAsset>(BOSSES_RESOURCE_PATH);
        BossesFile file = JsonConvert.DeserializeObject<BossesFile>(data.text, new StringEnumConverter());

        List<BossData> bosses = file.Bosses;
        bosses.Sort((a, b) => a.DifficultyLevel.CompareTo(b.DifficultyLevel));
        m_Bosses = bosses.ToArray();
        PickupsDropRate = file.PickupsDropRate;

        UpdateDifficultyLevel();
    }

    public BossData[] GetAllBossDatas()
    {
        return m_Bosses;
    }

    /// <summary>
    /// The active boss: the first boss not yet defeated, once it has been made active. With
    /// <paramref name="forceSkipActiveCheck"/> the first undefeated boss is returned whatever its state; with
    /// <paramref name="isRunBoss"/> the boss a run fights: the upcoming boss is made active first, and in the
    /// onboarding's first loop the run fights the final boss (Megatron) instead. Null once every boss is defeated.
    /// </summary>
    public BossData GetActiveBoss(bool forceSkipActiveCheck = false, bool isRunBoss = false)
    {
        BossData upcoming = GetFirstUndefeatedBoss();
        if (upcoming == null)
        {
            return null;
        }

        if (isRunBoss && upcoming.State != BossData.eBossState.ACTIVE)
        {
            upcoming.UpdateState(BossData.eBossState.ACTIVE);
        }

        if (isRunBoss && SingletonComponent<FTUXManager>.Instance.IsFirstLoop)
        {
            return m_Bosses[m_Bosses.Length - 1];
        }

        if (forceSkipActiveCheck || upcoming.State == BossData.eBossState.ACTIVE)
        {
            return upcoming;
        }

        return null;
    }

    public BossData GetUndefeatedBossWithLowestPoints()
    {
        BossData lowest = null;
        for (int i = 0; i < m_Bosses.Length; i++)
        {
            if (m_Bosses[i].State != BossData.eBossState.DEFEATED && (lowest == null || m_Bosses[i].Points < lowest.Points))
            {
                lowest = m_Bosses[i];
            }
        }

        return lowest;
    }

    /// <summary>
    /// The boss saved as the last defeated one, or null.
    /// </summary>
    public BossData GetLastDefeatedBoss()
    {
        string bossName = SaveManager.Instance.Load(LAST_DEFEATED_BOSS_KEY, string.Empty);
        for (int i = 0; i < m_Bosses.Length; i++)
        {
            if (m_Bosses[i].BossName == bossName)
            {
                return m_Bosses[i];
            }
        }

        return null;
    }

    public BossData GetBossAtDifficulty(int difficulty)
    {
        for (int i = 0; i < m_Bosses.Length; i++)
        {
            if (m_Bosses[i].DifficultyLevel == difficulty)
            {
                return m_Bosses[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Reads the difficulty level from the saved progress: the level of the first undefeated boss, the final
    /// boss's once all are defeated.
    /// </summary>
    public int UpdateDifficultyLevel()
    {
        BossData upcoming = GetFirstUndefeatedBoss();
        m_DifficultyLevel = upcoming != null ? upcoming.DifficultyLevel : FinalBossDifficulty;
        return m_DifficultyLevel;
    }

    private BossData GetFirstUndefeatedBoss()
    {
        for (int i = 0; i < m_Bosses.Length; i++)
        {
            if (m_Bosses[i].State != BossData.eBossState.DEFEATED)
            {
                return m_Bosses[i];
            }
        }

        return null;
    }
}
