/*
 * Plays a one-shot animation and an optional sound when the object is triggered. When that clip
 * ends, it switches to a looping follow-up animation with its own optional sound and an optional
 * camera shake. The follow-up stage is reached only through a callback handed to the animator in
 * Trigger. Resetting only sets a flag, and the untriggered animation is replayed on the next
 * OnEnable.
 */
using System.Collections;
using UnityEngine;
using TelraTia.BudgeAnimations;
using TelraTia.BBDrift.GameScene.Cameras;
using TelraTia;

namespace TelraTia.BBDrift.Common
{
    public class AnimateOnTrigger : BBDrift.GameScene.Triggerable
    {
        [SerializeField] protected float m_ShakeIntensity = 1f;
        [SerializeField] protected float m_ShakeDuration = 0.3f;

        [SerializeField] protected BudgeAnimator m_Animator;

        [SerializeField] protected bool m_ShakeOnAnimationDone;

        [SerializeField] protected string m_UntriggeredAnimationKey;

        [SerializeField] protected string m_OnTriggerAnimationKey;
        [SerializeField] protected AudioClip m_OnTriggerSFX;

        [SerializeField] protected string m_OnTriggerAnimationDoneKey;
        [SerializeField] protected AudioClip m_OnTriggerAnimationDoneSFX;

        /// <summary>
        /// Assigned in OnEnable, so Trigger hands the animator a delegate bound to
        /// OnTriggerAnimationCompleted, which subclasses may override.
        /// </summary>
        System.Action<string> m_OnTriggerAnimationDone;

        /// <summary>
        /// Set by ResetTrigger and cleared once OnEnable replays the untriggered animation, so a
        /// reset shows only when the object is next enabled.
        /// </summary>
        bool m_ResetAnim = false;

        private void OnEnable()
        {
            m_OnTriggerAnimationDone = OnTriggerAnimationCompleted;
            if (m_ResetAnim)
            {
                Hashtable paramTable = new Hashtable();
                paramTable.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.Once);
                m_Animator.Play(m_UntriggeredAnimationKey, paramTable);
                m_ResetAnim = false;
            }
        }

        public override void ResetTrigger()
        {
            m_ResetAnim = true;
            base.ResetTrigger();
        }

        public override void Trigger(GameEntity ge, params Object[] parameters)
        {
            Hashtable paramTable = new Hashtable();
            // The animator invokes this when the trigger clip ends, starting the follow-up stage;
            // WrapMode.Once lets the clip end.
            paramTable.Add(BudgeAnimator.eAnimationParameters.CLIP_ENDED_CALLBACK, m_OnTriggerAnimationDone);
            paramTable.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.Once);

            // Sound clips are optional; a null clip simply skips playback.
            if(m_OnTriggerSFX != null)
            {
                AudioManager.Instance.PlaySFX(m_OnTriggerSFX);
            }

            m_Animator.Play(m_OnTriggerAnimationKey, paramTable);

            base.Trigger(ge, parameters);
        }

        protected virtual void OnTriggerAnimationCompleted(string name)
        {
            Hashtable paramTable = new Hashtable();
            // Loop keeps the done animation repeating instead of stopping after one pass.
            paramTable.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.Loop);
            m_Animator.Play(m_OnTriggerAnimationDoneKey, paramTable);

            if(m_OnTriggerAnimationDoneSFX != null)
            {
                AudioManager.Instance.PlaySFX(m_OnTriggerAnimationDoneSFX);
            }


            // Shakes via the camera service using the serialized intensity and duration, 1 and 0.3
            // by default.
            if (m_ShakeOnAnimationDone)
            {
                InGameServiceLocator.Instance.GetService<CamerasController>().Shake(m_ShakeIntensity, m_ShakeDuration);
            }
        }
    }
}
