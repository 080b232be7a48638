/*
 * Reveals the reward icons one after another and counts up their amounts. After its reveal
 * finishes, each icon starts its amount sequence, which joins m_AnimatingIcons. The state is
 * marked done when that list empties, or right away when there are no icons. While it runs, a
 * looping tally sound plays whenever any icon is counting up.
 */
using TelraTia.BBDrift.Utilities;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Playables;

namespace TelraTia.BBDrift.Crate
{
    public class CrateRewardOpeningState : CrateRewardIconSequenceState
    {
        private const string NUMBERS_TALLY_LOOPING_SFX_KEY = "RewardOpeningNumbersTally";

        #region Inspector
        [SerializeField] private PlayableDirector m_IntroTextTimeline = null;
        [SerializeField] private PlayableAsset m_HideSequence = null;
        [SerializeField] private AudioClip m_NumbersTallyLoopSFX = null;
        [SerializeField] private AudioClip m_NumbersTallyEndSFX = null;
        #endregion

        #region CrateState Methods
        public override void OnBegin()
        {
            base.OnBegin();

            // Hold keeps the hide sequence on its last frame, so the intro text stays hidden after
            // the sequence ends.
            m_IntroTextTimeline.Play(m_HideSequence, DirectorWrapMode.Hold);
            RevealRewards();
        }

        public override void OnEnd()
        {
            base.OnEnd();

            m_AnimatingIcons.Clear();
        }

        /// <summary>
        /// Every frame this checks whether any active icon is counting up, then starts the loop if
        /// it is silent, or stops it if nothing is counting. Both clips must be assigned for any of
        /// this to run.
        /// </summary>
        public override void LateUpdateState()
        {
            base.LateUpdateState();

            if (m_NumbersTallyLoopSFX != null && m_NumbersTallyEndSFX != null)
            {
                bool isChecking = false;

                for (int i = 0; i < m_CrateRewardContext.ActiveRewardIcons.Count; ++i)
                {
                    if (m_CrateRewardContext.ActiveRewardIcons[i].IsIncrementing)
                    {
                        isChecking = true;
                        break;
                    }
                }

                if (!AudioManager.Instance.IsLoopingSFXActivelyPlaying(NUMBERS_TALLY_LOOPING_SFX_KEY))
                {
                    if (isChecking)
                    {
                        // The end clip is passed with the loop clip, to be handled by AudioManager
                        // when the loop stops.
                        AudioManager.Instance.PlayLoopingSFX(NUMBERS_TALLY_LOOPING_SFX_KEY, null, m_NumbersTallyLoopSFX, m_NumbersTallyEndSFX);
                    }
                }
                else
                {
                    if (!isChecking)
                    {
                        AudioManager.Instance.StopLoopingSFX(NUMBERS_TALLY_LOOPING_SFX_KEY);
                    }
                }
            }
        }

        public override string GetNextStateId()
        {
            return eCrateRewardStateId.RUN_BONUS_STATE;
        }

        public override void StopStateSequences()
        {
            base.StopStateSequences();

            // Stops the tally loop on skip so it doesn't keep playing into the next state.
            if (AudioManager.Instance.IsLoopingSFXActivelyPlaying(NUMBERS_TALLY_LOOPING_SFX_KEY))
            {
                AudioManager.Instance.StopLoopingSFX(NUMBERS_TALLY_LOOPING_SFX_KEY);
            }
        }
        #endregion

        #region Private/Protected
        protected void RevealRewards()
        {
            m_AnimatingIcons.Clear();

            // With no rewards, no icon will ever call back, so the state marks itself done here.
            if (m_CrateRewardContext.ActiveRewardIcons.Count == 0)
            {
                m_IsDone = true;
            }
            else
            {
                for (int i = 0; i < m_CrateRewardContext.ActiveRewardIcons.Count; ++i)
                {
                    StartRevealSequence(m_CrateRewardContext.ActiveRewardIcons[i], i * SEQUENCE_DELAY);
                }
            }
        }

        /// <summary>
        /// The callback is subscribed after BeginRevealSequence, and it unsubscribes itself when it
        /// fires, so each icon moves on to its amounts only once.
        /// </summary>
        protected void StartRevealSequence(FreeCrateCurrencyRewardIcon icon, float delay)
        {
            icon.InitializeRevealSequence();
            icon.BeginRevealSequence(delay);
            icon.ActiveSequenceDone += OnRevealSequenceDone;
        }

        protected void OnRevealSequenceDone(FreeCrateCurrencyRewardIcon icon)
        {
            icon.ActiveSequenceDone -= OnRevealSequenceDone;

            // The amounts start with no extra delay, because the staggering was already applied to
            // the reveal.
            StartAmountsSequence(icon, 0);
        }

        protected void StartAmountsSequence(FreeCrateCurrencyRewardIcon icon, float delay = 0)
        {
            // Shows the nav bar counters and turns off the store buttons while the amounts count
            // up; this runs once for each icon.
            SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI.ShowCurrencyCounters(null, true);
            SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI.SetStoreButtonsActive(false);

            icon.InitializeShowRewardAmountSequence();
            icon.BeginShowRewardAmount(delay);
            icon.ActiveSequenceDone += OnAmountsSequenceDone;
            // An icon joins the list only when its amounts begin, so an icon still in its reveal
            // is not counted yet.
            m_AnimatingIcons.Add(icon);
        }

        /// <summary>
        /// When the last icon in the list finishes its amounts, the state is marked done.
        /// </summary>
        protected void OnAmountsSequenceDone(FreeCrateCurrencyRewardIcon icon)
        {
            m_AnimatingIcons.Remove(icon);

            if (m_AnimatingIcons.Count == 0)
            {
                m_IsDone = true;
            }
        }
        #endregion
    }
}
