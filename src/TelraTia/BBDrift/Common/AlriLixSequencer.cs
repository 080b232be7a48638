using System;

namespace TelraTia.BBDrift.Common
{
    /// <summary>
    /// Plays its sprite sequence (its clip) once, whatever the clip's wrap mode, then calls back.
    /// </summary>
    public class AlriLixSequencer : BudgeAnimatedSprite
    {
        private Action m_OnComplete;

        /// <summary>
        /// Plays the sequence once from its first frame; <paramref name="onComplete"/> is called when it ends.
        /// </summary>
        public void PlayOnce(Action onComplete)
        {
            m_OnComplete = onComplete;

            m_AnimationCompleteDelegate -= OnSequenceCompleted;
            m_AnimationCompleteDelegate += OnSequenceCompleted;

            SetCustomBehaviourForAllAnimations(new AlriLixAnimationBehaviourPlayOnce(this));
            Play(ClipId);
        }

        private void OnSequenceCompleted(BudgeAnimatedSprite animSprite, int clipId)
        {
            m_AnimationCompleteDelegate -= OnSequenceCompleted;
            RemoveCustomBehaviour();

            Action onComplete = m_OnComplete;
            m_OnComplete = null;
            if (onComplete != null)
            {
                onComplete();
            }
        }
    }
}
