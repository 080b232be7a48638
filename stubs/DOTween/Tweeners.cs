// Stand-in for DOTween's tweener kinds (DOTween): a value from start to end, a linear path of waypoints, and the segment chains of punch and shake.
using System;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>Tweens a value from its start (given, or read from the target when the tween starts) to its end.</summary>
    internal sealed class ValueTweener<T> : Tweener
    {
        private readonly Func<T> m_Getter;
        private readonly DOSetter<T> m_Setter;
        private readonly Func<T, T, float, T> m_Lerp;
        private readonly Func<T, T> m_EndFromStart;
        private T m_Start;
        private T m_End;

        internal ValueTweener(object target, Func<T> getter, DOSetter<T> setter, T start, T end, float duration, Func<T, T, float, T> lerp, Func<T, T> endFromStart = null)
            : base(target, duration)
        {
            m_Getter = getter;
            m_Setter = setter;
            m_Start = start;
            m_End = end;
            m_Lerp = lerp;
            m_EndFromStart = endFromStart;
        }

        internal override void Startup()
        {
            if (m_Getter != null) m_Start = m_Getter();
            if (m_EndFromStart != null) m_End = m_EndFromStart(m_Start);
        }

        internal override void Apply(float time) => m_Setter(m_Lerp(m_Start, m_End, EasedRatio(time)));
    }

    /// <summary>A linear path from the start position through the waypoints, at constant speed along its length.</summary>
    internal sealed class PathTweener : Tweener
    {
        private readonly Func<Vector3> m_Getter;
        private readonly DOSetter<Vector3> m_Setter;
        private readonly Vector3[] m_Waypoints;
        private Vector3[] m_Points;
        private float[] m_Distances;

        internal PathTweener(object target, Func<Vector3> getter, DOSetter<Vector3> setter, Vector3[] waypoints, float duration)
            : base(target, duration)
        {
            m_Getter = getter;
            m_Setter = setter;
            m_Waypoints = (Vector3[])waypoints.Clone();
        }

        internal override void Startup()
        {
            m_Points = new Vector3[m_Waypoints.Length + 1];
            m_Points[0] = m_Getter();
            Array.Copy(m_Waypoints, 0, m_Points, 1, m_Waypoints.Length);
            m_Distances = new float[m_Points.Length];
            for (int i = 1; i < m_Points.Length; i++)
            {
                m_Distances[i] = m_Distances[i - 1] + Vector3.Distance(m_Points[i - 1], m_Points[i]);
            }
        }

        internal override void Apply(float time)
        {
            float length = m_Distances[m_Distances.Length - 1];
            float distance = Mathf.Clamp01(EasedRatio(time)) * length;
            int i = 1;
            while (i < m_Points.Length - 1 && distance > m_Distances[i]) i++;
            if (i >= m_Points.Length)
            {
                m_Setter(m_Points[0]);
                return;
            }
            float segment = m_Distances[i] - m_Distances[i - 1];
            float f = segment > 0f ? (distance - m_Distances[i - 1]) / segment : 1f;
            m_Setter(Vector3.LerpUnclamped(m_Points[i - 1], m_Points[i], f));
        }
    }

    /// <summary>A chain of eased segments through offsets from the start value (DOTween's punch and shake).</summary>
    internal sealed class SegmentTweener : Tweener
    {
        private readonly Func<Vector3> m_Getter;
        private readonly DOSetter<Vector3> m_Setter;
        private readonly Vector3[] m_Offsets;
        private readonly float[] m_Durations;
        private Vector3 m_Start;

        internal SegmentTweener(object target, Func<Vector3> getter, DOSetter<Vector3> setter, Vector3[] offsets, float[] durations, float duration)
            : base(target, duration)
        {
            m_Getter = getter;
            m_Setter = setter;
            m_Offsets = offsets;
            m_Durations = durations;
        }

        internal override void Startup() => m_Start = m_Getter();

        internal override void Apply(float time)
        {
            int index = 0;
            float segmentStart = 0f;
            while (index < m_Durations.Length - 1 && time > segmentStart + m_Durations[index])
            {
                segmentStart += m_Durations[index];
                index++;
            }
            float segmentDuration = m_Durations[index];
            float ratio = segmentDuration > 0f
                ? EaseManager.Evaluate(easeType, null, Mathf.Min(time - segmentStart, segmentDuration), segmentDuration, DOTween.DEFAULT_OVERSHOOT, DOTween.DEFAULT_PERIOD)
                : 1f;
            Vector3 from = index == 0 ? m_Start : m_Start + m_Offsets[index - 1];
            m_Setter(Vector3.LerpUnclamped(from, m_Start + m_Offsets[index], ratio));
        }
    }
}
