/*
 * Plays a boost's visual animations through its lifetime, with each entry in m_Animations pairing
 * an animator with optional reveal, loop and fade-out clip names. StartVisual shows entries and
 * runs reveal then loop. UpdateVisual, fed the boost's remaining time, starts each fade-out once
 * it fits in the time left, or hard-stops entries that have no fade. RefreshVisual sends fading
 * entries back to their loop, and StopVisual forces the fades. When a fade clip ends, the callback
 * hides the matching animator objects.
 */
using TelraTia.BBDrift.Common;
using TelraTia.BudgeAnimations;
using System;
using System.Collections;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    public class PlayerBoostVisual : MonoBehaviour
    {
        public enum eBoostVisualType
        {
            MAGNET,
            FULL_SHIELD,
            SIDE_SHIELD,
            SCORE
        }

        public eBoostVisualType BoostVisualType
        {
            get
            {
                return m_BoostVisualType;
            }
        }

        [SerializeField]
        protected eBoostVisualType m_BoostVisualType;

        protected Collider2D m_PlayerCollider;
        protected PlayerCar m_PlayerCar;

        [SerializeField]
        protected sAnimation[] m_Animations = new sAnimation[0];

        protected virtual void Awake()
        {
            // Resolves PlayerCar from the service locator; InitializeVisual depends on this having
            // run.
            m_PlayerCar = InGameServiceLocator.Instance.GetService<PlayerCar>();
        }

        public virtual void InitializeVisual(float scale)
        {
            // Caches whichever player collider is current at this moment (shield, robot or car)
            // and scales x and y uniformly, leaving z at 1.
            m_PlayerCollider = m_PlayerCar.Context.CurrentCollider;
            transform.localScale = new Vector3(scale, scale, 1);
        }

        /// <summary>
        /// Entries with a reveal key activate, play the reveal and queue the loop in Loop mode so
        /// it follows on. Entries with only a loop key start looping directly, and entries with
        /// neither are left as they are.
        /// </summary>
        public virtual void StartVisual()
        {
            for(int i = 0; i < m_Animations.Length; i++)
            {
                if(!string.IsNullOrEmpty(m_Animations[i].RevealAnimationKey))
                {
                    m_Animations[i].Animator.gameObject.SetActive(true);
                    m_Animations[i].Animator.Speed = 1.0f;
                    m_Animations[i].Animator.Play(m_Animations[i].RevealAnimationKey);
                    if(!string.IsNullOrEmpty(m_Animations[i].LoopAnimationKey))
                    {
                        m_Animations[i].Animator.Play(m_Animations[i].LoopAnimationKey, new Hashtable() { { BudgeAnimator.eAnimationParameters.QUEUE, true },
                        { BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.Loop } });
                    }
                }
                else if (!string.IsNullOrEmpty(m_Animations[i].LoopAnimationKey))
                {
                    m_Animations[i].Animator.gameObject.SetActive(true);
                    m_Animations[i].Animator.Speed = 1.0f;
                    m_Animations[i].Animator.Play(m_Animations[i].LoopAnimationKey, new Hashtable() { { BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.Loop } });
                }
            }
        }

        /// <summary>
        /// An entry with a fade-out starts it once the remaining time fits within that clip: with a
        /// 0.5 s clip, 0.4 s left starts it, and the IsPlaying check keeps it from restarting each
        /// frame. An entry without a fade-out is stopped and deactivated as soon as the time
        /// reaches zero or below.
        /// </summary>
        public virtual void UpdateVisual(float timeLeft)
        {
            for (int i = 0; i < m_Animations.Length; i++ )
            {
                if (!string.IsNullOrEmpty(m_Animations[i].FadeOutAnimationKey))
                {
                    if (timeLeft <= m_Animations[i].Animator.GetAnimationClip(m_Animations[i].FadeOutAnimationKey).length &&
                        !m_Animations[i].Animator.IsPlaying(m_Animations[i].FadeOutAnimationKey))
                    {
                        Hashtable t_FadeOutParameters = new Hashtable();
                        // The clip-ended callback deactivates the entry once its fade completes.
                        t_FadeOutParameters.Add(BudgeAnimator.eAnimationParameters.CLIP_ENDED_CALLBACK, new Action<string>(OnAnimationClipEnded));

                        m_Animations[i].Animator.Speed = 1.0f;
                        m_Animations[i].Animator.Play(m_Animations[i].FadeOutAnimationKey, t_FadeOutParameters);
                    }
                }
                else
                {
                    if (timeLeft <= 0)
                    {
                        m_Animations[i].Animator.CurrentWrapMode = WrapMode.Once;
                        m_Animations[i].Animator.Stop();

                        m_Animations[i].Animator.gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Only entries currently in their fade-out that also have a loop key go back to looping,
        /// at normal speed.
        /// </summary>
        public virtual void RefreshVisual()
        {
            for(int i = 0; i < m_Animations.Length; i++)
            {
                if(!string.IsNullOrEmpty(m_Animations[i].FadeOutAnimationKey) && m_Animations[i].Animator.IsPlaying(m_Animations[i].FadeOutAnimationKey))
                {
                    if(!string.IsNullOrEmpty(m_Animations[i].LoopAnimationKey))
                    {
                        m_Animations[i].Animator.Speed = 1.0f;
                        m_Animations[i].Animator.Play(m_Animations[i].LoopAnimationKey);
                    }
                }
            }
        }

        /// <summary>
        /// Starts the fade-out on every entry that has one, at the given playback speed; entries
        /// without a fade are left untouched.
        /// </summary>
        public virtual void StopVisual(float speed = 1.0f)
        {
            for (int i = 0; i < m_Animations.Length; i++)
            {
                if (!string.IsNullOrEmpty(m_Animations[i].FadeOutAnimationKey))
                {
                    Hashtable t_FadeOutParameters = new Hashtable();
                    t_FadeOutParameters.Add(BudgeAnimator.eAnimationParameters.CLIP_ENDED_CALLBACK, new Action<string>(OnAnimationClipEnded));

                    m_Animations[i].Animator.Speed = speed;
                    m_Animations[i].Animator.Play(m_Animations[i].FadeOutAnimationKey, t_FadeOutParameters);
                }
            }
        }

        /// <summary>
        /// Empty by default; derived visuals may react to hits here.
        /// </summary>
        public virtual void OnHit()
        {

        }

        protected void OnAnimationClipEnded(string clipName)
        {
            // Deactivates every entry whose fade-out key equals the ended clip name.
            for (int i = 0; i < m_Animations.Length; i++)
            {
                if (!string.IsNullOrEmpty(m_Animations[i].FadeOutAnimationKey) && m_Animations[i].FadeOutAnimationKey.CompareTo(clipName) == 0)
                {
                    m_Animations[i].Animator.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Inspector-filled pairing of one animator with its clip names; an empty key skips that
        /// phase.
        /// </summary>
        [Serializable]
        protected struct sAnimation
        {
            public BudgeAnimator Animator;
            public string RevealAnimationKey;
            public string LoopAnimationKey;
            public string FadeOutAnimationKey;
            public string HitAnimationKey;
        }
    }
}
