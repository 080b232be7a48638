/*
 * Draws the player's shield: StartVisual plays reveal and loop animations, places four side pieces
 * on the active collider's edges and re-measures clip lengths to time the glow. UpdateVisual
 * shrinks the glow once the time left drops to half the shortest fade-out clip. StopVisual shrinks
 * it faster by the given speed, then stops loops that have no fade-out. m_HasStoppedGlow links the
 * two: each shrink sets it, and the next start then replays reveals and grows the glow back.
 */
using TelraTia.BudgeAnimations;
using DG.Tweening;
using System.Collections;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    public class PlayerShieldVisual : PlayerBoostVisual
    {
        [SerializeField] private GameObject m_Glow;
        [SerializeField] private Transform m_LeftSide;
        [SerializeField] private Transform m_TopSide;
        [SerializeField] private Transform m_RightSide;
        [SerializeField] private Transform m_BottomSize;

        private float m_ShortestRevealTime;
        private float m_ShortestFadeOutTime;

        private bool m_HasStoppedGlow;
        private Tweener m_LastGlowShrink;
        private float m_GlowInitialScale;

        protected override void Awake()
        {
            base.Awake();
            m_GlowInitialScale = m_Glow.transform.localScale.x;
        }

        public override void StartVisual()
        {
            bool hasGlowBeenStopped = m_HasStoppedGlow;

            // Reveal animations play only after the glow was stopped, with the loop queued behind
            // them; otherwise the loop starts directly.
            for (int i = 0; i < m_Animations.Length; ++i)
            {
                if (!string.IsNullOrEmpty(m_Animations[i].RevealAnimationKey) && hasGlowBeenStopped)
                {
                    m_Animations[i].Animator.gameObject.SetActive(true);
                    m_Animations[i].Animator.Speed = 1f;
                    m_Animations[i].Animator.Play(m_Animations[i].RevealAnimationKey);

                    if (!string.IsNullOrEmpty(m_Animations[i].LoopAnimationKey))
                    {
                        m_Animations[i].Animator.Play(m_Animations[i].LoopAnimationKey
                            , new Hashtable(){{BudgeAnimator.eAnimationParameters.QUEUE, true},
                                {BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.Loop}});
                    }
                }
                else if (!string.IsNullOrEmpty(m_Animations[i].LoopAnimationKey))
                {
                    m_Animations[i].Animator.gameObject.SetActive(true);
                    m_Animations[i].Animator.Speed = 1f;
                    m_Animations[i].Animator.Play(m_Animations[i].LoopAnimationKey, new Hashtable() { { BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.Loop } });
                }
            }

            ResetToActiveScale();

            RestartAnimations(true);
        }

        public override void UpdateVisual(float timeLeft)
        {
            base.UpdateVisual(timeLeft);
            // Fires once, because TweenShrinkGlow sets m_HasStoppedGlow.
            if (!m_HasStoppedGlow && timeLeft <= m_ShortestFadeOutTime)
            {
                TweenShrinkGlow(TurnOffGlow, 1f);
            }
        }

        public override void RefreshVisual()
        {
            base.RefreshVisual();
            StartVisual();
        }

        public override void StopVisual(float speed)
        {
            base.StopVisual(speed);
            TweenShrinkGlow(ManualStop, speed);
        }

        private void TweenShrinkGlow(TweenCallback onComplete, float speed)
        {
            m_HasStoppedGlow = true;
            // Shrinks from the initial scale to zero over the fade time divided by speed, so a
            // speed of 2 halves the duration.
            var tweener = DOTween.To(UpdateGlowSize, m_GlowInitialScale, 0f, m_ShortestFadeOutTime / speed);
            tweener.easeType = Ease.InBounce;
            tweener.onComplete = onComplete;
            m_LastGlowShrink = tweener;
        }

        private void UpdateGlowSize(float ratio)
        {
            m_Glow.transform.localScale = new Vector3(ratio, ratio, 1f);
        }

        private void TurnOffGlow()
        {
            m_Glow.SetActive(false);
        }

        private void ManualStop()
        {
            TurnOffGlow();
            
            for (int i = 0; i < m_Animations.Length; ++i)
            {
                if (string.IsNullOrEmpty(m_Animations[i].FadeOutAnimationKey))
                {
                    m_Animations[i].Animator.CurrentWrapMode = WrapMode.Once;
                    m_Animations[i].Animator.Stop();
                }
            }
        }

        /// <summary>
        /// Places the side pieces on the edges of the collider's extents. In the car-to-robot and
        /// robot-run states, the circular shield collider's radius is used for both extents.
        /// </summary>
        private void ResetToActiveScale()
        {
            var activeCollider = m_PlayerCollider;
            Vector2 colliderExtents = activeCollider.bounds.extents;

            if (m_PlayerCar.Context.CurrentState.StateId == CarContext.eCarStates.CAR_TO_ROBOT.ToString()
                || m_PlayerCar.Context.CurrentState.StateId == CarContext.eCarStates.ROBOT_RUN.ToString())
            {
                activeCollider = m_PlayerCar.Context.ShieldCollider;
                CircleCollider2D circleCollider = activeCollider as CircleCollider2D;
                float radiusValue = circleCollider.radius;
                colliderExtents = new Vector2(radiusValue, radiusValue);
            }

            Vector2 sideletScale = Vector2.one;
            Vector2 sideScale = Vector2.one;

            sideletScale.y = colliderExtents.y;

            m_LeftSide.localPosition = activeCollider.offset + new Vector2(-colliderExtents.x, 0f);
            m_RightSide.localPosition = activeCollider.offset + new Vector2(colliderExtents.x, 0f);

            // Left and right pieces stretch vertically to the extent; top and bottom stay at unit
            // scale.
            m_LeftSide.localScale = sideletScale;
            m_RightSide.localScale = sideletScale;

            m_TopSide.localPosition = activeCollider.offset + new Vector2(0f, colliderExtents.y);
            m_BottomSize.localPosition = activeCollider.offset + new Vector2(0f, -colliderExtents.y);

            m_TopSide.localScale = sideScale;
            m_BottomSize.localScale = sideScale;
        }

        /// <summary>
        /// Sets the fade time to half the shortest fade-out clip, using −1 as a sentinel and 0.1
        /// when there is none; clips of 0.8 and 0.6 give 0.3. The reveal time is the shortest
        /// reveal clip, capped at 2 seconds.
        /// </summary>
        private void RestartAnimations(bool isAlreadyPlaying = true)
        {
            m_ShortestFadeOutTime = -1f;
            m_ShortestRevealTime = 2f;

            for (int i = 0; i < m_Animations.Length; ++i)
            {
                if (!string.IsNullOrEmpty(m_Animations[i].FadeOutAnimationKey))
                {
                    float clipLength = m_Animations[i].Animator.GetAnimationClip(m_Animations[i].FadeOutAnimationKey).length;
                    if (m_ShortestFadeOutTime == -1f || clipLength < m_ShortestFadeOutTime)
                    {
                        m_ShortestFadeOutTime = clipLength;
                    }
                }

                if (!string.IsNullOrEmpty(m_Animations[i].RevealAnimationKey))
                {
                    float clipLength = m_Animations[i].Animator.GetAnimationClip(m_Animations[i].RevealAnimationKey).length;
                    if (clipLength < m_ShortestRevealTime)
                    {
                        m_ShortestRevealTime = clipLength;
                    }
                }
            }

            if (m_ShortestFadeOutTime == -1f)
            {
                m_ShortestFadeOutTime = 0.1f;
            }
            else
            {
                m_ShortestFadeOutTime /= 2f;
            }
            

            m_Glow.SetActive(true);

            // Kills an unfinished shrink so it cannot fight the regrow or turn the glow off.
            if(m_LastGlowShrink != null && !m_LastGlowShrink.isComplete) { m_LastGlowShrink.Kill(); }
            // A stopped glow grows back from zero over the reveal time; otherwise it snaps to full
            // size.
            if (m_HasStoppedGlow)
            {
                var tweener = DOTween.To(UpdateGlowSize, 0f, m_GlowInitialScale, m_ShortestRevealTime);
                tweener.easeType = Ease.OutBounce;
                m_HasStoppedGlow = false;
            }
            else
            {
                UpdateGlowSize(m_GlowInitialScale);
            }
        }
    }
}
