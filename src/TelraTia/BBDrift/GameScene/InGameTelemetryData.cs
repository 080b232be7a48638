/*
 * Holds per-run telemetry state (the current character and level, the boss, and every character
 * used) and forwards run events to Telemetry and UserPropertyTracking with that state. Initialize
 * must run first each run, since it sets the character and boss and resets the used-character
 * list.
 */
namespace TelraTia.BBDrift.GameScene
{
    using System.Collections.Generic;
    using BBDrift.WorldWideEvents;

    public class InGameTelemetryData
    {
        public const string ENDLESS_MODE = "EndlessMode";

        public void Initialize(string characterName, int characterLevel, string bossName)
        {
            m_CurrentCharacter = characterName;
            m_CurrentCharacterLevel = characterLevel;
            m_UsedCharacters.Clear();
            m_UsedCharacters.Add(characterName);

            m_CurrentBoss = bossName;
        }

        #region Start
        public void RunStarted()
        {
            Telemetry.Run_Started(m_CurrentCharacter, m_CurrentBoss);
            UserPropertyTracking.Instance.RunStarted();
        }

        public void RunCancelled()
        {
            Telemetry.Run_Canceled(m_CurrentBoss);
        }

        /// <summary>
        /// A defeated boss counts as completion; otherwise the failure is sent with the percentage
        /// as text and FailedLastLoop is set.
        /// </summary>
        public void RunEnded(bool defeatedBoss, string segmentName, int runPercentage)
        {
            if (defeatedBoss)
            {
                RunCompleted();
            }
            else
            {
                Telemetry.Run_Failed(m_CurrentCharacter, m_CurrentBoss, segmentName, runPercentage.ToString());
                GameStatistics.Instance.FailedLastLoop = true;
            }

            UserPropertyTracking.Instance.RunEnded(m_CurrentBoss);
        }

        public void RewardedGiven(int softCurrencyCollected, int hardCurrencyCollected)
        {
            UserPropertyTracking.Instance.RewardGiven(m_CurrentBoss, softCurrencyCollected, hardCurrencyCollected);
        }

        public void BossStarted()
        {
            UserPropertyTracking.Instance.BossFightStarted(m_CurrentBoss, m_CurrentCharacter, m_CurrentCharacterLevel);
        }

        #endregion

        #region Combat

        /// <summary>
        /// The backup becomes current for later events. The backup-failure event names the run's
        /// first character and fires only if the list already held one, i.e. after Initialize.
        /// </summary>
        public void BackupCalled(string backupCharacter, int characterLevel, string segmentName)
        {
            m_UsedCharacters.Add(backupCharacter);
            m_CurrentCharacter = backupCharacter;
            m_CurrentCharacterLevel = characterLevel;

            if (m_UsedCharacters.Count > 1)
            {
                Telemetry.Run_Failed_BackUp(m_UsedCharacters[0], m_CurrentBoss, m_CurrentCharacter, segmentName);
            }
        }

        public void PlayerDied()
        {
            UserPropertyTracking.Instance.OnPlayerDeath(m_CurrentBoss);
        }

        public void PlayerRevived()
        {
            UserPropertyTracking.Instance.OnPlayerContinue(m_CurrentBoss); 
        }

        #endregion

        private void RunCompleted()
        {
            // Backups used equals the list size minus one, e.g. a starting character plus two
            // backups sends "2".
            Telemetry.Run_Completed(m_CurrentCharacter, m_CurrentBoss, (m_UsedCharacters.Count - 1).ToString());
            UserPropertyTracking.Instance.BossDefeated(m_CurrentBoss);
        }

        private const string SEGMENT_POSITION_FORMAT = "{0}_{1}";

        private string m_CurrentCharacter;
        private int m_CurrentCharacterLevel;
        private string m_CurrentBoss;
        /// <summary>
        /// The first entry is the starting character; duplicates are kept if a character is called
        /// twice.
        /// </summary>
        private List<string> m_UsedCharacters = new List<string>();
    }
}
