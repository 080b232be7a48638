/*
 * Drives a looping spotlight hint on a continue panel during a forced continue.
 * StartForcedContinue aims the circle transition at the panel and starts a cycle in which the hint
 * timer alternates between PlayPointHint and OnPointHintDone. The timer's done callback is
 * reassigned at each step to choose the next one. OnContinueSelected ends the cycle by setting the
 * callback to an empty action and showing the circle screen.
 */
using TelraTia.BBDrift.TransitionScreens;
using UnityEngine;

namespace TelraTia.BBDrift
{
    public class ContinueFTUXHandler : MonoBehaviour
    {
        [SerializeField]
        private CircleTransitionManager m_CircleTransition;

        [SerializeField]
        private float m_LoopingHintDuration;

        [SerializeField]
        private float m_LoopingHintDelay;

        private const float CIRCLE_TRANSITION_ALPHA = 0.6f;
        private const float CIRCLE_RADIUS = 100f;

        private CircleTransitionManager.Parameters m_CircleParameters = new CircleTransitionManager.Parameters();
        private BBDriftTimer m_HintTimer = new BBDriftTimer(0f, false);
        private Transform m_TargetHintPosition;
        void Awake()
        {
            // This subscription is replaced, not added to, as soon as PlayPointHint assigns
            // m_OnDone directly.
            m_HintTimer.m_OnDone += PlayPointHint;
            m_CircleParameters.Alpha = CIRCLE_TRANSITION_ALPHA;
            m_CircleParameters.Radius = CIRCLE_RADIUS;
        }

        void Update()
        {
            // Ticks the hint timer each frame so its done callback can fire and advance the hint
            // loop.
            m_HintTimer.Update();
        }

        void OnDestroy()
        {
            m_HintTimer.m_OnDone -= PlayPointHint;
        }

        public void StartForcedContinue(Transform panelToHint)
        {
            // Target and origin stay fixed for the whole hint loop, so the panel is captured once
            // here.
            m_CircleParameters.Target = panelToHint;
            m_CircleParameters.Origin = panelToHint.position;
            PlayPointHint();
        }

        public void OnContinueSelected()
        {
            // An empty action stops the loop, since the next time the timer finishes it no longer
            // calls either hint method.
            m_HintTimer.m_OnDone = () => { };
            m_CircleTransition.ShowScreen(m_CircleParameters);
        }

        private void PlayPointHint()
        {
            m_CircleTransition.HideScreen(m_CircleParameters);
            // The hint phase lasts m_LoopingHintDuration and the pause between hints lasts
            // m_LoopingHintDelay; each method starts the timer for its phase and names the other
            // as the next callback.
            m_HintTimer.Start(m_LoopingHintDuration);
            m_HintTimer.m_OnDone = OnPointHintDone;
        }

        private void OnPointHintDone()
        {
            m_CircleTransition.ShowScreen(m_CircleParameters);
            m_HintTimer.m_OnDone = PlayPointHint;
            m_HintTimer.Start(m_LoopingHintDelay);
        }
    }
}
