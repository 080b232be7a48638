/*
 * Opening step that plays the intro text timeline and marks itself done once that timeline's
 * duration has passed, then hands over to the reveal state. With no text timeline or sequence, it
 * is done right away.
 */
using TelraTia.BBDrift.Utilities;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Playables;
using TelraTia.BBDrift.TextUtilities;

namespace TelraTia.BBDrift.Crate
{
    public class CrateRewardIntroState : CrateRewardState
    {
        #region Inspector
        [Header("Text")]
        [SerializeField] private PlayableDirector m_IntroTextTimeline = null;
        [SerializeField] private PlayableAsset m_IntroTextSequence = null;
        [SerializeField] private TextOutline m_TextOutline = null;
        #endregion

        public override void OnBegin()
        {
            base.OnBegin();
            ShowIntroText();
        }

        public override string GetNextStateId()
        {
            return eCrateRewardStateId.REVEAL_STATE;
        }

        private void ShowIntroText()
        {
            if (m_IntroTextTimeline != null && m_IntroTextSequence != null)
            {
                // Turns on per-update outline rendering while the intro text animates.
                m_TextOutline.RenderOnUpdate = true;
                m_IntroTextTimeline.Play(m_IntroTextSequence);
                // The done flag is set when the sequence duration has passed, not from a timeline
                // callback. The call id is not kept, so this delay cannot be cancelled.
                DelayCall.BySeconds((float)m_IntroTextSequence.duration, OnTextShown);
            }
            else
            {
                OnTextShown();
            }
        }

        private void OnTextShown()
        {
            m_IsDone = true;
        }
    }
}
