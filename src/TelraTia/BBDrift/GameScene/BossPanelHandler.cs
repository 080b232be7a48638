/*
 * Shows the active boss's introduction panel, plays a timeline when the boss target score is
 * reached, and plays an exit timeline once the intro has started and the approach flag is set.
 * Awake subscribes to the intro-start event of the dialogue panel during the first loop, or of the
 * boss panel otherwise. OnDestroy unsubscribes from the same one. That event is what sets the
 * intro flag.
 */
using UnityEngine;
using UnityEngine.Playables;
using TelraTia.BBDrift.GameModes.Bosses;

namespace TelraTia.BBDrift.GameScene
{
    public class BossPanelHandler : MonoBehaviour
    {
        [SerializeField]
        private InGameInfoPanel m_BossPanel = null;
        [SerializeField]
        private PlayableDirector m_BossScoreReachedPlayable = null;
        [SerializeField]
        private PlayableDirector m_BossScoreReachedExitPlayable = null;

        private bool m_HasShownBossPanelOnGameStart = false;
        private bool m_HasShownBossPanelIncoming = false;
        private bool m_IsApprochSequenceDone = false;

        [SerializeField]
        private bool m_HasFinishPlayingBossApproch = false;

        private MegatronDialoguePanel m_MegatronPanel;

        private void Awake()
        {
            if (FTUX.FTUXManager.Instance.IsFirstLoop)
            {
                m_MegatronPanel = PersistentObjectManager.Instance.MegatronDialoguePanel;
                m_MegatronPanel.m_OnIntroSequenceStart += OnBossIntroSequenceStart;
            }
            else
            {
                m_BossPanel.m_OnIntroSequenceStart += OnBossIntroSequenceStart;
            }
        }

        private void OnDestroy()
        {
            if (m_BossPanel != null)
            {
                // IsInstanceNull is checked first so that teardown does not touch Instance when no
                // manager exists. The unsubscribe target matches the panel Awake chose.
                if (!FTUX.FTUXManager.IsInstanceNull && FTUX.FTUXManager.Instance.IsFirstLoop && m_MegatronPanel != null)
                {
                    m_MegatronPanel.m_OnIntroSequenceStart -= OnBossIntroSequenceStart;
                }
                else
                {
                    m_BossPanel.m_OnIntroSequenceStart -= OnBossIntroSequenceStart;
                }
            }
        }

        protected void Update()
        {
            // m_IsApprochSequenceDone latches to true, so the exit timeline plays at most once.
            if (m_HasFinishPlayingBossApproch && m_HasShownBossPanelIncoming && !m_IsApprochSequenceDone)
            {
                m_IsApprochSequenceDone = true;
                m_BossScoreReachedExitPlayable.Play();
            }
        }

        public void ShowCurrentBossPanel(float delay = 1)
        {
            // The panel is shown at most once per instance and never during the first loop.
            if (!m_HasShownBossPanelOnGameStart && !FTUX.FTUXManager.Instance.IsFirstLoop)
            {
                m_HasShownBossPanelOnGameStart = true;
                BossProgression.BossData data = Singleton<BossDataManager>.Instance.GetActiveBoss(false, false);
                if (data != null)
                {
                    // The localized format string receives the localized boss name, a single space
                    // and the boss's point target.
                    string payoffMessage = string.Format(LocalizationManager.Instance.GetLocalizedString("PAYOFF_TOREACH_AT"), data.LocalizedBossName, " ", data.Points.ToString());
                    m_BossPanel.BeginIntroductionSequence(data.BossName, payoffMessage, null, delay);
                }
            }
        }

        public void OnBossTargetScoreReached()
        {
            m_BossScoreReachedPlayable.Play();
        }

        private void OnBossIntroSequenceStart()
        {
            m_HasShownBossPanelIncoming = true;
        }
    }
}
