/*
 * Wraps BudgeAnimator to play named hand clips either looping or once. Before each play it stops
 * the current clip and refills one shared parameter table. Single-shot clips register a clip-ended
 * callback that runs the caller's action at most once, while looping clips register none.
 */
using TelraTia.BudgeAnimations;
using System;
using System.Collections;
using UnityEngine;


namespace TelraTia.BBDrift.Hints {
    [RequireComponent(typeof(BudgeAnimator))]
    public class HandHintAnimator : MonoBehaviour {

        /// <summary>
        /// These names must match the clip names known to BudgeAnimator. FingerUp and FingerDown
        /// map to the "SwipeUp" and "SwipeDown" clips.
        /// </summary>
        private static class Animations {
            public const string IdleUp = "IdleUp";
            public const string IdleDown = "IdleDown";
            public const string Pointing = "Pointing";
            public const string FingerUp = "SwipeUp";
            public const string FingerDown = "SwipeDown";
        }

        private BudgeAnimator m_HandAnimator;
        private Action m_OnAnimationDone;

        /// <summary>
        /// A single table reused by every play, cleared before each one.
        /// </summary>
        private Hashtable m_Parameters = new Hashtable();

        #region Engine Methods
        /// <summary>
        /// The getter fetches the component lazily, so play calls that arrive before this
        /// component's Awake still find the animator.
        /// </summary>
        private BudgeAnimator HandAnimator {
            get {
                if (m_HandAnimator == null) {
                    m_HandAnimator = GetComponent<BudgeAnimator>();
                }
                return m_HandAnimator;
            }
        }
        private void Awake() {
            m_HandAnimator = GetComponent<BudgeAnimator>();
        }
        #endregion

        #region Animation Handling
        public void PlayIdleUp() {
            PlayLoopingAimaion(Animations.IdleUp);
        }

        public void PlayIdleDown() {
            PlayLoopingAimaion(Animations.IdleDown);
        }

        public void PlayLoopingPoint() {
            PlayLoopingAimaion(Animations.Pointing);
        }

        public void PlaySinglePoint(Action onDone = null) {
            PlaySingleAimaion(Animations.Pointing, onDone);
        }

        public void PlayFingerDown(Action onDone = null) {
            PlaySingleAimaion(Animations.FingerDown, onDone);
        }

        public void PlayFingerUp(Action onDone = null) {
            PlaySingleAimaion(Animations.FingerUp, onDone);
        }

        private void PlayLoopingAimaion(string clipName) {
            m_Parameters.Clear();
            m_Parameters.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.Loop);
            HandAnimator.Stop();
            HandAnimator.Play(clipName, m_Parameters);
        }

        private void PlaySingleAimaion(string clipName, Action onDone = null) {
            // A new single-shot play replaces any action still waiting from an earlier one.
            m_OnAnimationDone = onDone;
            m_Parameters.Clear();
            m_Parameters.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.Once);
            m_Parameters.Add(BudgeAnimator.eAnimationParameters.CLIP_ENDED_CALLBACK, new Action<string>(OnAnimationDone));
            HandAnimator.Stop();
            HandAnimator.Play(clipName, m_Parameters);
        }

        /// <summary>
        /// The clip name is ignored. The action is cleared before invoking, so a callback that
        /// starts another single clip keeps its new action.
        /// </summary>
        private void OnAnimationDone(string clipName) {
            if (m_OnAnimationDone != null) {
                var action = m_OnAnimationDone;
                m_OnAnimationDone = null;
                action();
            }
        }
        #endregion Animation Handling
    }
}
