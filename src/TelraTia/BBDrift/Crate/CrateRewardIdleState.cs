/*
 * The waiting step before the crate opens. The tap prompt is kept off screen, then slides in and
 * plays its intro half a second after the state begins. The state's base OnBegin is held back
 * until that happens. Skipping cancels the pending show, sends the crate timeline to its end and
 * hides the prompt. Ending the state plays the prompt's outro.
 */
using TelraTia.BBDrift.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Playables;
using TelraTia.BBDrift.TextUtilities;

namespace TelraTia.BBDrift.Crate
{
    public class CrateRewardIdleState : CrateRewardState
    {
        private const float OFFSCREEN_POS = -512f;
        private const float TEXT_SHOW_DELAY = 0.5f;

        #region Inspector
        [SerializeField] private PlayableDirector m_TapTextTimeline = null;
        [SerializeField] private PlayableAsset m_IntroTextSequence = null;
        [SerializeField] private PlayableAsset m_OutroTextSequence = null;
        [SerializeField] private PlayableAsset m_HiddenTextSequence = null;
        [SerializeField] private HighlightLocalizedText m_Text = null;
        #endregion

        #region Private Vars
        /// <summary>
        /// Id of the pending ShowText call, or -1 when none is pending; SafeCancel takes it by ref.
        /// </summary>
        private int m_DelayCallId = -1;
        private Vector3 m_InitialPosition = new Vector3();
        private Vector3 m_OffscreenPosition = new Vector3();
        #endregion

        #region Unity Methods
        protected override void Awake()
        {
            base.Awake();

            // Keeps the authored x and z but moves the prompt to y = -512 in world space, so it
            // stays hidden until ShowText brings it back.
            m_InitialPosition = transform.position;
            m_OffscreenPosition = m_InitialPosition;
            m_OffscreenPosition.y = OFFSCREEN_POS;

            transform.position = m_OffscreenPosition;
        }
        #endregion

        #region CrateState Methods
        public override string GetNextStateId()
        {
            return eCrateRewardStateId.OPENING_STATE;
        }

        public override void OnBegin()
        {
            // The base OnBegin is not called here. ShowText calls it once the delay has passed, so
            // whatever the base starts begins half a second late.
            m_DelayCallId = DelayCall.BySeconds(TEXT_SHOW_DELAY, ShowText);
        }

        public override void OnEnd()
        {
            base.OnEnd();
            HideText();
        }

        public override void StopStateSequences()
        {
            base.StopStateSequences();
            // Sets the crate timeline to its duration before stopping it, so the crate is left in
            // its final pose.
            m_CrateTimeline.time = m_CrateTimeline.duration;
            m_CrateTimeline.Stop();
            // Cancelling here stops ShowText from bringing the prompt back after a skip.
            DelayCallUtilities.SafeCancel(ref m_DelayCallId);
            AnimateText(m_HiddenTextSequence);
        }

        #endregion

        #region Private/Protected Methods
        private void ShowText()
        {
            transform.position = m_InitialPosition;
            AnimateText(m_IntroTextSequence);
            m_Text.RefreshText();
            base.OnBegin();
        }

        private void HideText()
        {
            AnimateText(m_OutroTextSequence);
        }

        /// <summary>
        /// Does nothing when the tap text director or the given sequence is not assigned.
        /// </summary>
        private void AnimateText(PlayableAsset sequence)
        {
            if (m_TapTextTimeline != null && sequence != null)
            {
                m_TapTextTimeline.Play(sequence);
            }
        }
        #endregion
    }
}
