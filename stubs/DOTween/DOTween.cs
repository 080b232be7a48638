// Stand-in for DG.Tweening.DOTween (DOTween): creates tweens and sequences, and updates the Manual ones.
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        internal const Ease DEFAULT_EASE_TYPE = Ease.OutQuad;
        internal const float DEFAULT_OVERSHOOT = 1.70158f;
        internal const float DEFAULT_PERIOD = 0f;

        /// <summary>The UpdateType given to tweens when they are created.</summary>
        public static UpdateType defaultUpdateType = UpdateType.Normal;

        public static Tweener To(DOSetter<float> setter, float startValue, float endValue, float duration)
        {
            return new ValueTweener<float>(null, null, setter, startValue, endValue, duration, Mathf.LerpUnclamped);
        }

        public static Sequence Sequence() => new Sequence();

        /// <summary>Advances the tweens whose UpdateType is Manual.</summary>
        public static void ManualUpdate(float deltaTime, float unscaledDeltaTime)
        {
            TweenManager.Update(UpdateType.Manual, deltaTime, unscaledDeltaTime);
        }
    }
}
