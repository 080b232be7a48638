// Stand-in for DG.Tweening.Core.Easing.EaseManager (DOTween): DOTween's ease curves, computed for real.
using System;

namespace DG.Tweening.Core.Easing
{
    public static class EaseManager
    {
        private const float PI_OVER_2 = (float)Math.PI * 0.5f;
        private const float TWO_PI = (float)Math.PI * 2f;

        public static float Evaluate(Ease easeType, EaseFunction customEase, float time, float duration, float overshootOrAmplitude, float period)
        {
            switch (easeType)
            {
                case Ease.Linear:
                    return time / duration;
                case Ease.InSine:
                    return -(float)Math.Cos(time / duration * PI_OVER_2) + 1f;
                case Ease.OutSine:
                    return (float)Math.Sin(time / duration * PI_OVER_2);
                case Ease.InOutSine:
                    return -0.5f * ((float)Math.Cos(Math.PI * time / duration) - 1f);
                case Ease.InQuad:
                    time /= duration;
                    return time * time;
                case Ease.InOutQuad:
                    time /= duration * 0.5f;
                    if (time < 1f) return 0.5f * time * time;
                    time -= 1f;
                    return -0.5f * (time * (time - 2f) - 1f);
                case Ease.InCubic:
                    time /= duration;
                    return time * time * time;
                case Ease.OutCubic:
                    time = time / duration - 1f;
                    return time * time * time + 1f;
                case Ease.InOutCubic:
                    time /= duration * 0.5f;
                    if (time < 1f) return 0.5f * time * time * time;
                    time -= 2f;
                    return 0.5f * (time * time * time + 2f);
                case Ease.InQuart:
                    time /= duration;
                    return time * time * time * time;
                case Ease.OutQuart:
                    time = time / duration - 1f;
                    return -(time * time * time * time - 1f);
                case Ease.InOutQuart:
                    time /= duration * 0.5f;
                    if (time < 1f) return 0.5f * time * time * time * time;
                    time -= 2f;
                    return -0.5f * (time * time * time * time - 2f);
                case Ease.InCirc:
                    time /= duration;
                    return -((float)Math.Sqrt(1f - time * time) - 1f);
                case Ease.OutCirc:
                    time = time / duration - 1f;
                    return (float)Math.Sqrt(1f - time * time);
                case Ease.InOutCirc:
                    time /= duration * 0.5f;
                    if (time < 1f) return -0.5f * ((float)Math.Sqrt(1f - time * time) - 1f);
                    time -= 2f;
                    return 0.5f * ((float)Math.Sqrt(1f - time * time) + 1f);
                case Ease.OutElastic:
                    return OutElastic(time, duration, overshootOrAmplitude, period);
                case Ease.InBack:
                    time /= duration;
                    return time * time * ((overshootOrAmplitude + 1f) * time - overshootOrAmplitude);
                case Ease.OutBack:
                    time = time / duration - 1f;
                    return time * time * ((overshootOrAmplitude + 1f) * time + overshootOrAmplitude) + 1f;
                case Ease.InOutBack:
                    overshootOrAmplitude *= 1.525f;
                    time /= duration * 0.5f;
                    if (time < 1f) return 0.5f * (time * time * ((overshootOrAmplitude + 1f) * time - overshootOrAmplitude));
                    time -= 2f;
                    return 0.5f * (time * time * ((overshootOrAmplitude + 1f) * time + overshootOrAmplitude) + 2f);
                case Ease.InBounce:
                    return 1f - BounceOut(duration - time, duration);
                case Ease.OutBounce:
                    return BounceOut(time, duration);
                case Ease.OutQuad:
                default:
                    // OutQuad, DOTween's fallback for Unset and any other value.
                    time /= duration;
                    return -time * (time - 2f);
            }
        }

        public static EaseFunction ToEaseFunction(Ease ease)
        {
            return (time, duration, overshootOrAmplitude, period) => Evaluate(ease, null, time, duration, overshootOrAmplitude, period);
        }

        private static float OutElastic(float time, float duration, float amplitude, float period)
        {
            if (time == 0f) return 0f;
            time /= duration;
            if (time == 1f) return 1f;
            if (period == 0f) period = duration * 0.3f;
            float s;
            if (amplitude < 1f)
            {
                amplitude = 1f;
                s = period / 4f;
            }
            else
            {
                s = period / TWO_PI * (float)Math.Asin(1f / amplitude);
            }
            return amplitude * (float)Math.Pow(2, -10 * time) * (float)Math.Sin((time * duration - s) * TWO_PI / period) + 1f;
        }

        private static float BounceOut(float time, float duration)
        {
            time /= duration;
            if (time < 1f / 2.75f) return 7.5625f * time * time;
            if (time < 2f / 2.75f)
            {
                time -= 1.5f / 2.75f;
                return 7.5625f * time * time + 0.75f;
            }
            if (time < 2.5f / 2.75f)
            {
                time -= 2.25f / 2.75f;
                return 7.5625f * time * time + 0.9375f;
            }
            time -= 2.625f / 2.75f;
            return 7.5625f * time * time + 0.984375f;
        }
    }
}
