// Stand-in for DG.Tweening.TweenSettingsExtensions (DOTween): the chained settings of a tween and Sequence.Append.
namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null && t.m_Active) t.easeType = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            if (t != null && t.m_Active && !t.m_Started && t.m_SequenceParent == null)
            {
                t.m_Delay = delay;
                t.m_ElapsedDelay = 0f;
            }
            return t;
        }

        /// <summary>loops: -1 for infinite; 0 counts as 1.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            if (t != null && t.m_Active && !t.m_Started && t.m_SequenceParent == null)
            {
                t.m_Loops = loops < -1 ? -1 : loops == 0 ? 1 : loops;
                t.m_LoopType = loopType;
            }
            return t;
        }

        /// <summary>Uses DOTween.defaultUpdateType; isIndependentUpdate plays on unscaled time.</summary>
        public static T SetUpdate<T>(this T t, bool isIndependentUpdate) where T : Tween
        {
            return t.SetUpdate(DOTween.defaultUpdateType, isIndependentUpdate);
        }

        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate) where T : Tween
        {
            if (t != null && t.m_Active)
            {
                t.m_UpdateType = updateType;
                t.m_IsIndependentUpdate = isIndependentUpdate;
            }
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null && t.m_Active) t.onComplete = action;
            return t;
        }

        public static Sequence Append(this Sequence s, Tween t)
        {
            if (s == null || !s.m_Active || s.m_Started) return s;
            if (t == null || !t.m_Active || t.m_SequenceParent != null) return s;
            s.Insert(s.m_Duration, t);
            return s;
        }
    }
}
