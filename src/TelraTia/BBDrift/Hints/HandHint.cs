/*
 * Shows an on-screen hand hint that fades its child sprites in and out with DOTween and acts out
 * one of four gestures: a swipe between two points, a single tap, a looping tap or a sideways
 * emphasis shake. Each public Play method stops the timer, stores a target position and callback,
 * then fades in and chains the gesture through completion callbacks. Gestures finish with FadeOut,
 * whose completion snaps the hand to m_Destination, restores rotation and idle pose, and fires the
 * stored onDone once. The timer, ticked in Update, ends timed looping taps.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using System.Linq;

namespace TelraTia.BBDrift.Hints {
    public class HandHint : MonoBehaviour {
        private const float FADE_TIME = 0.15f;
        /// <summary>
        /// Sprites whose name contains this text are dropped from m_Sprites in Awake, so fades
        /// never change their alpha.
        /// </summary>
        private const string FADE_IGNORE_SPRITE = "cirle";
        private const int NUM_EMPHASIS_LOOPS = 2;
        private const float DEFAULT_EMPHASIS_DURATION = 0.75f;

        /// <summary>
        /// Emphasis path alternates between these offsets from the hint position; at (0,0,0) the
        /// five points are x = -100, -200, -100, -200, -100.
        /// </summary>
        private static readonly Vector3 EMPHASIS_START_OFFSET = new Vector3(-100.0f, 0.0f, 0.0f);
        private static readonly Vector3 EMPHASIS_END_OFFSET = new Vector3(-200.0f, 0.0f, 0.0f);
        private static readonly Vector3 EMPHASIS_ROTATION = new Vector3(0.0f, 0.0f, 270.0f);


        [SerializeField]
        private HandHintAnimator m_HandAnimator;

        [SerializeField]
        private float m_DefaultAngle;

        private List<AlriLix> m_Sprites;
        /// <summary>
        /// Used as each fade tween's start value, so a fade begun mid-fade continues from the
        /// current alpha rather than jumping.
        /// </summary>
        private float m_CurrentSpriteAlpha;
        private Vector3[] m_EmphasisPath = new Vector3[5];
        private Quaternion m_DefaultRotation;

        private float m_Duration;
        private Vector3 m_Origin;
        private Vector3 m_Destination;
        private Action m_OnFadeInDone;
        private Action m_OnFadeOutDone;


        private BBDriftTimer m_Timer = new BBDriftTimer(0f, true);

        #region Engine Methods
        private void Awake() {
            if (m_HandAnimator != null) {
                // Passing true also collects sprites on inactive children.
                m_Sprites = new List<AlriLix>(m_HandAnimator.GetComponentsInChildren<AlriLix>(true));
                m_Sprites.RemoveAll((AlriLix sprite) => sprite.name.Contains(FADE_IGNORE_SPRITE));
                // FadeOutDone runs synchronously here, before m_DefaultRotation is set and while
                // m_Destination is still the zero vector, so the hand moves there and
                // ResetRotation below reapplies the real rotation.
                FadeOut(true);
            }


            m_DefaultRotation = Quaternion.Euler(0.0f, 0.0f, m_DefaultAngle);
            ResetRotation();
            m_Timer.m_OnDone += OnTimerDone;
        }

        private void Update() {
            m_Timer.Update();
        }

        private void OnDestroy() {
            m_Timer.m_OnDone -= OnTimerDone;
        }
        #endregion Engine Methods

        public void InitInGame() {
            // Replaces the field-initialized timer and subscribes to the new one; Update only
            // ticks whichever instance m_Timer holds.
            m_Timer = new BBDriftTimer(0f, false);
            m_Timer.m_OnDone += OnTimerDone;

            ClearHint();
        }

        #region Public Methods
        public void PlaySwipe(Vector3 destination, float duration = 1.0f, Action onDone = null) {
            PlaySwipe(transform.position, destination, duration, onDone);
        }

        public void PlaySwipe(Vector3 origin, Vector3 destination, float duration = 1.0f, Action onDone = null) {
            // Stopping the timer keeps a pending looping-point timeout from fading out this new
            // gesture.
            m_Timer.Stop();
            m_Origin = origin;
            m_Destination = destination;
            m_Duration = duration;
            m_OnFadeOutDone = onDone;
            transform.position = m_Origin;
            SwipeStart();
        }

        public void PlaySinglePoint() {
            PlaySinglePoint(transform.position);
        }

        public void PlaySinglePoint(Vector3 position) {
            m_Timer.Stop();
            m_Destination = position;
            transform.position = position;
            FadeIn(false, SinglePointStart);
        }

        /// <summary>
        /// The default of -1 starts no timer, so the loop runs until ClearHint or another Play
        /// call.
        /// </summary>
        public void PlayLoopingPoint(float duration = -1, Action onDone = null) {
            PlayLoopingPoint(transform.position, duration, onDone);
        }

        public void PlayLoopingPoint(Vector3 position, float duration = -1, Action onDone = null) {
            m_Timer.Stop();
            m_Destination = position;
            m_OnFadeOutDone = onDone;
            transform.position = position;
            FadeIn(false, LoopingPointStart);
            // Only positive durations start the timer; on expiry OnTimerDone fades the hand out.
            if (duration > 0) {
                m_Timer.Start(duration);
            }
        }

        public void PlayEmphasis(float duration = DEFAULT_EMPHASIS_DURATION, Action onDone = null) {
            PlayEmphasis(transform.position, duration, onDone);
        }

        public void PlayEmphasis(Vector3 position, float duration = DEFAULT_EMPHASIS_DURATION, Action onDone = null) {
            m_Timer.Stop();
            m_Destination = position;
            m_Duration = duration;
            m_OnFadeOutDone = onDone;
            transform.position = position;
            // Rotation first, then the path is built from the position just set; SetEmphasisPath
            // also moves the hand onto the first path point.
            SetEmphasisRotation();
            SetEmphasisPath();
            FadeIn(false, EmphasisShake);
        }

        public void ClearHint() {
            m_Timer.Stop();
            // Clearing both callbacks stops an in-flight fade-in from starting its gesture and
            // keeps the caller's onDone from running after the fade-out.
            m_OnFadeInDone = null;
            m_OnFadeOutDone = null;
            FadeOut();
        }
        #endregion

        #region Helper Methods
        private void FadeIn(bool immediate = false, Action onDone = null) {
            m_OnFadeInDone = onDone;
            if (!immediate) {
                // SetUpdate(true) runs the tween on unscaled time, so fades still play while
                // Time.timeScale is zero.
                DOTween.To(FadeUpdate, m_CurrentSpriteAlpha, 1.0f, FADE_TIME).SetUpdate(true).SetEase(Ease.InQuad)
                        .OnComplete(FadeInDone);
            }
            else {
                FadeUpdate(1.0f);
                FadeInDone();
            }
        }

        private void FadeOut(bool immediate = false) {
            if (!immediate) {
                DOTween.To(FadeUpdate, m_CurrentSpriteAlpha, 0, FADE_TIME).SetUpdate(true).SetEase(Ease.OutQuad)
                        .OnComplete(FadeOutDone);
            }
            else {
                FadeUpdate(0.0f);
                FadeOutDone();
            }
        }

        private void FadeUpdate(float alpha) {
            m_CurrentSpriteAlpha = alpha;
            if (m_Sprites != null) {
                for (int i = 0; i < m_Sprites.Count; i++) {
                    m_Sprites[i].Alpha = m_CurrentSpriteAlpha;
                }
            }
        }

        private void FadeInDone() {
            if (m_OnFadeInDone != null) {
                // Cleared before invoking so the callback fires once and may itself start a fade
                // that stores a new callback.
                var action = m_OnFadeInDone;
                m_OnFadeInDone = null;
                action();
            }
        }

        private void FadeOutDone() {
            ResetRotation();
            // After an emphasis shake the hand sits at the start offset; this returns it to the
            // target point.
            transform.position = m_Destination;
            m_HandAnimator.PlayIdleUp();
            if (m_OnFadeOutDone != null) {
                var action = m_OnFadeOutDone;
                m_OnFadeOutDone = null;
                action();
            }
        }

        #region Swipe
        private void SwipeStart() {
            FadeIn(false);
            // The move starts only after the finger-down animation reports completion.
            m_HandAnimator.PlayFingerDown(MoveToDestination);
        }

        private void MoveToDestination() {
            m_HandAnimator.PlayIdleDown();
            // Travel lasts m_Duration with an in-out ease and also uses unscaled time.
            gameObject.transform.DOMove(m_Destination, m_Duration).SetUpdate(true).SetEase(Ease.InOutQuad)
                .OnComplete(SwipeEnd);
        }

        private void SwipeEnd() {
            // Fade-out and finger-up animation play at the same time.
            FadeOut();
            m_HandAnimator.PlayFingerUp();
        }
        #endregion Swipe

        #region Single Point
        private void SinglePointStart() {
            m_HandAnimator.PlaySinglePoint(PointEnd);
        }

        private void LoopingPointStart() {
            // Passes no completion callback, so only the timer or ClearHint ends this gesture.
            m_HandAnimator.PlayLoopingPoint();
        }

        private void PointEnd() {
            FadeOut();
        }
        #endregion Single Point

        #region Emphasis
        private void EmphasisShake() {
            m_HandAnimator.PlayIdleUp();
            // Traverses all five points linearly in m_Duration seconds in total, with path
            // resolution 10.
            transform.DOPath(m_EmphasisPath, m_Duration, PathType.Linear, PathMode.Full3D, 10).SetUpdate(true).SetEase(Ease.Linear)
                .OnComplete(EmphasisEnd);
        }

        private void EmphasisEnd() {
            FadeOut();
        }

        private void SetEmphasisRotation() {
            gameObject.transform.rotation = Quaternion.Euler(EMPHASIS_ROTATION);
        }

        private void ResetRotation() {
            gameObject.transform.rotation = m_DefaultRotation;
        }

        private void SetEmphasisPath() {
            for (int i = 0; i < m_EmphasisPath.Length; i++) {
                // Even indices take the start offset, so the path both begins and ends at the
                // start offset.
                if (i % 2 == 0) {
                    m_EmphasisPath[i] = gameObject.transform.position + EMPHASIS_START_OFFSET;
                }
                else {
                    m_EmphasisPath[i] = gameObject.transform.position + EMPHASIS_END_OFFSET;
                }
            }
            gameObject.transform.position = m_EmphasisPath[0];
        }
        #endregion
        private void OnTimerDone() {
            FadeOut();
        }
        #endregion
    }
}
