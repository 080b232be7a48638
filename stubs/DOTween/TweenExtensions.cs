// Stand-in for DG.Tweening.TweenExtensions (DOTween): control of a created tween.
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenExtensions
    {
        /// <summary>Stops the tween; with complete, it first goes to its end and fires OnComplete.</summary>
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.m_Active) return;
            if (complete) t.DoComplete();
            t.DoKill();
        }

        public static T Pause<T>(this T t) where T : Tween
        {
            if (t != null && t.m_Active) t.isPlaying = false;
            return t;
        }

        /// <summary>A yield instruction that waits until the tween is complete or killed.</summary>
        public static CustomYieldInstruction WaitForCompletion(this Tween t)
        {
            if (t == null || !t.m_Active) return null;
            return new WaitForTweenCompletion(t);
        }

        private sealed class WaitForTweenCompletion : CustomYieldInstruction
        {
            private readonly Tween m_Tween;

            internal WaitForTweenCompletion(Tween t) { m_Tween = t; }

            public override bool keepWaiting => m_Tween.m_Active && !m_Tween.isComplete;
        }
    }
}
