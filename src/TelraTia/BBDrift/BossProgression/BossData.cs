using System.Collections.Generic;
using Newtonsoft.Json;
using TelraTia.BBDrift.Crate;

namespace TelraTia.BBDrift.BossProgression
{
    /// <summary>
    /// The definition of one boss (read from the bosses data file) and its progress, kept in the save.
    /// </summary>
    public class BossData
    {
        public enum eBossState
        {
            INACTIVE,
            ACTIVE,
            DEFEATED
        }

        #region Constants

        private const string STATE_SAVE_KEY_FORMAT = "BOSS_STATE_{0}";
        private const string PREVIOUS_STATE_SAVE_KEY_FORMAT = "BOSS_PREVIOUS_STATE_{0}";
        private const string NAME_LOCALIZATION_KEY_FORMAT = "BOSS_NAME_{0}";
        private const string QUOTE_LOCALIZATION_KEY_FORMAT = "BOSS_QUOTE_{0}";

        #endregion

        #region Definition

        [JsonProperty]
        public string BossName { get; private set; }

        [JsonProperty]
        public BossUtilities.eBossTypes BossType { get; private set; }

        [JsonProperty]
        public BossDataManager.eBossSubType BossVisualType { get; private set; }

        /// <summary>
        /// The boss kind of each phase of a multi-type boss; null for the others.
        /// </summary>
        [JsonProperty]
        public List<BossUtilities.eBossTypes> Phases { get; private set; }

        [JsonProperty]
        public List<BossDataManager.eBossSubType> PhasesVisualType { get; private set; }

        /// <summary>
        /// The score that reaches the boss.
        /// </summary>
        [JsonProperty]
        public int Points { get; private set; }

        /// <summary>
        /// The boss's place in the progression, from 1.
        /// </summary>
        [JsonProperty]
        public int DifficultyLevel { get; private set; }

        [JsonProperty]
        public CrateConfig.sRewardInfo Reward { get; private set; }

        /// <summary>
        /// The Megatron taunt played once the boss is defeated; empty for none.
        /// </summary>
        [JsonProperty]
        public string TauntKey { get; private set; }

        public bool HasTaunt
        {
            get { return !string.IsNullOrEmpty(TauntKey); }
        }

        public string LocalizedBossName
        {
            get { return LocalizationManager.Instance.GetLocalizedString(string.Format(NAME_LOCALIZATION_KEY_FORMAT, BossName.ToUpperInvariant())); }
        }

        public string LocalizedQuoteText
        {
            get { return LocalizationManager.Instance.GetLocalizedString(string.Format(QUOTE_LOCALIZATION_KEY_FORMAT, BossName.ToUpperInvariant())); }
        }

        #endregion

        #region Progress

        public eBossState State
        {
            get { return (eBossState)SaveManager.Instance.Load(string.Format(STATE_SAVE_KEY_FORMAT, BossName), (int)eBossState.INACTIVE); }
        }

        /// <summary>
        /// The state the boss leaderboard last showed.
        /// </summary>
        public eBossState PreviousState
        {
            get { return (eBossState)SaveManager.Instance.Load(string.Format(PREVIOUS_STATE_SAVE_KEY_FORMAT, BossName), (int)eBossState.INACTIVE); }
        }

        public void UpdateState(eBossState state)
        {
            SaveManager.Instance.Save(string.Format(STATE_SAVE_KEY_FORMAT, BossName), (int)state);
        }

        /// <summary>
        /// Records the current state as the one the leaderboard has shown.
        /// </summary>
        public void UpdatePreviousState()
        {
            SaveManager.Instance.Save(string.Format(PREVIOUS_STATE_SAVE_KEY_FORMAT, BossName), (int)State);
        }

        #endregion
    }
}
