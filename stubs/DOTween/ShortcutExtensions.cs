// Stand-in for DG.Tweening.ShortcutExtensions (DOTween): the Transform and Material shortcuts the game calls, and DOKill.
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        #region Transform

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return new ValueTweener<Vector3>(target, () => target.position, x => target.position = x, default, endValue, duration, Vector3.LerpUnclamped);
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return new ValueTweener<float>(target, () => target.localPosition.x, x =>
            {
                Vector3 p = target.localPosition;
                p.x = x;
                target.localPosition = p;
            }, 0f, endValue, duration, Mathf.LerpUnclamped);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return new ValueTweener<Vector3>(target, () => target.localScale, x => target.localScale = x, default, endValue, duration, Vector3.LerpUnclamped);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScaleY(this Transform target, float endValue, float duration)
        {
            return new ValueTweener<float>(target, () => target.localScale.y, y =>
            {
                Vector3 s = target.localScale;
                s.y = y;
                target.localScale = s;
            }, 0f, endValue, duration, Mathf.LerpUnclamped);
        }

        /// <summary>RotateMode.Fast: from the current euler angles by the shortest way to each end angle.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode)
        {
            return new ValueTweener<Vector3>(target, () => target.eulerAngles, x => target.rotation = Quaternion.Euler(x), default, endValue, duration,
                Vector3.LerpUnclamped, start => start + ShortestRotation(start, endValue));
        }

        /// <summary>A linear path (the only PathType the game names) through the world-space waypoints.</summary>
        public static Tweener DOPath(this Transform target, Vector3[] path, float duration, PathType pathType, PathMode pathMode, int resolution)
        {
            return new PathTweener(target, () => target.position, x => target.position = x, path, duration);
        }

        /// <summary>A linear path through the local-space waypoints.</summary>
        public static Tweener DOLocalPath(this Transform target, Vector3[] path, float duration, PathType pathType, PathMode pathMode, int resolution)
        {
            return new PathTweener(target, () => target.localPosition, x => target.localPosition = x, path, duration);
        }

        /// <summary>DOTween's punch: decaying back-and-forth segments from the current scale, ending on it.</summary>
        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato, float elasticity)
        {
            if (duration <= 0f)
            {
                Debug.LogWarning("DOPunchScale: duration can't be 0, returning NULL without creating a tween");
                return null;
            }
            elasticity = Mathf.Clamp01(elasticity);
            float strength = punch.magnitude;
            int iterations = Math.Max(2, (int)(vibrato * duration));
            float decay = strength / iterations;
            float[] durations = SegmentDurations(duration, iterations);
            Vector3[] offsets = new Vector3[iterations];
            for (int i = 0; i < iterations - 1; i++)
            {
                if (i == 0) offsets[i] = punch;
                else if (i % 2 != 0) offsets[i] = -Vector3.ClampMagnitude(punch, strength * elasticity);
                else offsets[i] = Vector3.ClampMagnitude(punch, strength);
                strength -= decay;
            }
            return new SegmentTweener(target, () => target.localScale, x => target.localScale = x, offsets, durations, duration);
        }

        /// <summary>DOTween's shake (randomness 90, fading out) with a fixed pseudo-random sequence, ending on the current scale.</summary>
        public static Tweener DOShakeScale(this Transform target, float duration, float strength, int vibrato)
        {
            if (duration <= 0f)
            {
                Debug.LogWarning("DOShakeScale: duration can't be 0, returning NULL without creating a tween");
                return null;
            }
            const float RANDOMNESS = 90f;
            var random = new System.Random(0);
            Func<float, float, float> range = (min, max) => min + (max - min) * (float)random.NextDouble();
            float magnitude = strength;
            int iterations = Math.Max(2, (int)(vibrato * duration));
            float decay = magnitude / iterations;
            float[] durations = SegmentDurations(duration, iterations);
            Vector3[] offsets = new Vector3[iterations];
            float angle = range(0f, 360f);
            for (int i = 0; i < iterations - 1; i++)
            {
                if (i > 0) angle = angle - 180f + range(-RANDOMNESS, RANDOMNESS);
                float radians = angle * Mathf.Deg2Rad;
                Vector3 onPlane = new Vector3(magnitude * Mathf.Cos(radians), magnitude * Mathf.Sin(radians), 0f);
                offsets[i] = Quaternion.AngleAxis(range(-RANDOMNESS, RANDOMNESS), Vector3.up) * onPlane;
                magnitude -= decay;
            }
            return new SegmentTweener(target, () => target.localScale, x => target.localScale = x, offsets, durations, duration);
        }

        #endregion

        #region Material

        public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
        {
            return new ValueTweener<float>(target, () => target.GetFloat(property), x => target.SetFloat(property, x), 0f, endValue, duration, Mathf.LerpUnclamped);
        }

        #endregion

        /// <summary>Kills the tweens whose target is this component (completing them first if asked); returns how many.</summary>
        public static int DOKill(this Component target, bool complete = false)
        {
            return Core.TweenManager.Kill(target, complete);
        }

        /// <summary>Segment lengths that grow with each iteration, scaled to sum to the duration.</summary>
        private static float[] SegmentDurations(float duration, int iterations)
        {
            float[] durations = new float[iterations];
            float sum = 0f;
            for (int i = 0; i < iterations; i++)
            {
                durations[i] = duration * ((i + 1) / (float)iterations);
                sum += durations[i];
            }
            for (int i = 0; i < iterations; i++) durations[i] *= duration / sum;
            return durations;
        }

        /// <summary>The change from start to end per axis, wrapped to at most 180 degrees.</summary>
        private static Vector3 ShortestRotation(Vector3 start, Vector3 end)
        {
            Vector3 change = Vector3.zero;
            for (int axis = 0; axis < 3; axis++)
            {
                float e = end[axis] > 360f ? end[axis] % 360f : end[axis];
                float c = e - start[axis];
                float abs = Math.Abs(c);
                if (abs > 180f) c = c > 0f ? -(360f - abs) : 360f - abs;
                change[axis] = c;
            }
            return change;
        }
    }
}
