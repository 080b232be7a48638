/*
 * Debug sub-dashboard for the boss leaderboard. SetupUI wires its buttons and fills the boss
 * dropdown, ClearUI undoes the same wiring, and the defeat-next button hands off to the
 * sequencer's test routine.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TelraTia.BBDrift.BossProgression;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.DebugDashboard;

namespace TelraTia.BBDrift.BossLeaderboard
{
    public class BossLeaderboardDebugDashboard : SubDashboard
    {
        [SerializeField]
        private BossLeaderboardSequencer m_Sequencer = null;
        [SerializeField]
        private Button m_DefeatNextBoss = null;
        [SerializeField]
        private Button m_DefeatAll = null;
        [SerializeField]
        private Dropdown m_BossIndexDropdown = null;
        [SerializeField]
        private Button m_SetBoss = null;

        public override void SetupUI()
        {
            m_DefeatNextBoss.onClick.AddListener(DefeatNextBoss);
            m_DefeatAll.onClick.AddListener(DefeatAllBosses);
            m_SetBoss.onClick.AddListener(SetBossIndex);

            List<string> bossNames = new List<string>();
            BossData[] all = BossDataManager.Instance.GetAllBossDatas();
            for (int i = 0; i < all.Length; i++)
            {
                // Labels are one-based, so the first boss reads "1-" followed by its localized
                // name.
                bossNames.Add(string.Format("{0}-{1}", (i + 1).ToString(), all[i].LocalizedBossName));
            }

            // The default label repeats the first entry's format, so this needs at least one boss
            // in the array.
            DebugDashboardUtility.LoadDropdown(m_BossIndexDropdown, bossNames, string.Format("{0}-{1}", (1).ToString(), all[0].LocalizedBossName));
        }

        public override void ClearUI()
        {
            // Removes the exact delegates added in SetupUI, so a later SetupUI does not stack
            // duplicate listeners.
            m_DefeatNextBoss.onClick.RemoveListener(DefeatNextBoss);
            m_DefeatAll.onClick.RemoveListener(DefeatAllBosses);
            m_SetBoss.onClick.RemoveListener(SetBossIndex);
            DebugDashboardUtility.ClearDropdown(m_BossIndexDropdown);
        }

        private void DefeatNextBoss()
        {
            m_Sequencer.Testing_DefeatNextBoss();
        }

        private void DefeatAllBosses()
        {
        }

        private void SetBossIndex()
        {
        }
    }
}
