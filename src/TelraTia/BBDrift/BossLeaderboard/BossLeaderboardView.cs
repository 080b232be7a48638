/*
 * Leaderboard screen that hands its animation work to the sequencer. Loading initializes the
 * sequencer and makes the back button return to character select. Opening starts either the
 * defeated or the intro sequence and sets nav bar visibility from FTUX progress. Regaining focus
 * resumes a pending next-active sequence, and closing stops looping sounds and unloads the
 * Megatron panel.
 */
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.FTUX;
using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift.BossLeaderboard
{
    public class BossLeaderboardView : View
    {
        [SerializeField]
        private BossLeaderboardSequencer m_Sequencer = null;

        public override void OnViewLoaded(Dictionary<string, object> parameters)
        {
            base.OnViewLoaded(parameters);
            m_Sequencer.Initialize();
            FlowManager.Instance.OnBackButtonPressed = FlowManagerUtility.ReturnToCharacterSelect;
        }

        protected override void OnViewOpened()
        {
            base.OnViewOpened();

            // ShowDefeated reflects the flag loaded in Initialize, so the load step has to run
            // first.
            if (m_Sequencer.ShowDefeated)
            {
                m_Sequencer.ShowDefeatedSequence();
            }
            else
            {
                m_Sequencer.ShowIntroScroll();
            }

            // refresh nav button states for possible FTUX state change
            SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI.UpdateButtonStates();

            // show button state depending on FTUX progress
            if (SaveManager.Instance.FTUXHasSeenBossLeaderboard || SingletonComponent<FTUXManager>.Instance.CurrentPhase >= eFTUXStateId.FOURTH_LOOP_STATE)
            {
                SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI.Show(null);
                // Recorded so later openings show the nav bar regardless of FTUX phase.
                SaveManager.Instance.FTUXHasSeenBossLeaderboard = true;
            }
            else
            {
                SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI.Hide(false, null);
            }
        }

        protected override void OnFocusGain()
        {
            base.OnFocusGain();
            if (m_Sequencer.ShowNextActive)
            {
                // Uses the sequencer's own delay, on top of the one ShowNextActiveSequence waits
                // itself.
                DelayCall.BySeconds(BossLeaderboardSequencer.SEQUENCE_DELAY, m_Sequencer.ShowNextActiveSequence);
            }
        }

        protected override void OnViewClosed()
        {
            base.OnViewClosed();
            AudioManager.Instance.StopAllLoopingSFX();

            SingletonComponent<PersistentObjectManager>.Instance.UnloadMegatronPanel();
        }
    }
}
