/*
 * Shows a lane warning in an on or off state by playing named clips on a BudgeAnimator. Activate
 * and Deactivate either play an opening or closing clip and then queue the looping idle, or, when
 * immediate, switch straight to the looping idle. Awake looks for the animator in child objects
 * when none is assigned, and a missing animator only logs an error.
 */
using TelraTia.BudgeAnimations;
using UnityEngine;

namespace TelraTia.BBDrift.Common
{
    public class LaneWarning : MonoBehaviour
    {
        [SerializeField]
        private BudgeAnimator m_Animator = default;

        /// <summary>
        /// These parameter tables are static, so all instances share them. Nothing in the class
        /// changes them.
        /// </summary>
        private static readonly System.Collections.Hashtable IDLE_PARAMETERS = new System.Collections.Hashtable()
        {
            {BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.Loop}
        };

        /// <summary>
        /// Adds QUEUE to the looping wrap mode. It is used only for the idle played right after an
        /// opening or closing clip.
        /// </summary>
        private static readonly System.Collections.Hashtable NEXT_IDLE_PARAMETERS = new System.Collections.Hashtable()
        {
            {BudgeAnimator.eAnimationParameters.QUEUE, true },
            {BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.Loop}
        };

        internal static class AnimationNames
        {
            public const string OPEN = "Opening";
            public const string IDLE_ON = "Idle_On";
            public const string IDLE_OFF = "Idle_Off";
            public const string CLOSE = "Closing";
        }

        /// <summary>
        /// The serialized reference takes priority. The child search runs only when it is empty.
        /// </summary>
        private void Awake()
        {
            if (m_Animator == null)
            {
                m_Animator = GetComponentInChildren<BudgeAnimator>();
            }
        }

        /// <summary>
        /// When immediate is true, the opening clip is skipped and the on-idle starts at once.
        /// </summary>
        public void Activate(bool immediate = false)
        {
            if (!immediate)
            {
                PlayAnimation(AnimationNames.OPEN, AnimationNames.IDLE_ON);
            }
            else
            {
                PlayIdle(AnimationNames.IDLE_ON);
            }
        }

        public void Deactivate(bool immediate = false)
        {
            if (!immediate)
            {
                PlayAnimation(AnimationNames.CLOSE, AnimationNames.IDLE_OFF);
            }
            else
            {
                PlayIdle(AnimationNames.IDLE_OFF);
            }
        }

        /// <summary>
        /// The transition clip starts first so that the idle, played with the queue flag, follows
        /// it.
        /// </summary>
        private void PlayAnimation(string animationName, string nextIdle)
        {
            if (m_Animator != null)
            {
                m_Animator.Play(animationName);
                m_Animator.Play(nextIdle, NEXT_IDLE_PARAMETERS);
            }
            else
            {
                Debudge.LogError("Animator is null!");
            }
        }

        private void PlayIdle(string idleName)
        {
            if (m_Animator != null)
            {
                m_Animator.Play(idleName, IDLE_PARAMETERS);
            }
            else
            {
                Debudge.LogError("Animator is null!");
            }
        }
    }
}
