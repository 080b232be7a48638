// Stand-in for DG.Tweening.Sequence (DOTween): plays its appended tweens on one timeline.
using System.Collections.Generic;
using DG.Tweening.Core;
using DG.Tweening.Core.Easing;
using UnityEngine;

namespace DG.Tweening
{
    public sealed class Sequence : Tween
    {
        private readonly List<Tween> m_Children = new List<Tween>();
        private float m_LastPosition;

        internal Sequence() : base(0f, Ease.Linear)
        {
        }

        /// <summary>Takes a tween out of the manager and places it at a position of this timeline (its delay becomes part of the position).</summary>
        internal void Insert(float atPosition, Tween t)
        {
            TweenManager.Remove(t);
            atPosition += t.m_Delay;
            t.m_Delay = t.m_ElapsedDelay = 0f;
            if (t.m_Loops < 0) t.m_Loops = 1;
            t.m_SequenceParent = this;
            t.m_AutoKill = false;
            t.m_SequencedPosition = atPosition;
            m_Duration = Mathf.Max(m_Duration, atPosition + t.FullDuration);
            m_Children.Add(t);
        }

        internal override void Startup()
        {
        }

        internal override void Apply(float time)
        {
            float position = m_Duration > 0f
                ? m_Duration * EaseManager.Evaluate(easeType, null, time, m_Duration, DOTween.DEFAULT_OVERSHOOT, DOTween.DEFAULT_PERIOD)
                : 0f;
            bool forward = position >= m_LastPosition;
            m_LastPosition = position;
            int count = m_Children.Count;
            for (int n = 0; n < count; n++)
            {
                Tween child = m_Children[forward ? n : count - 1 - n];
                if (!child.m_Active) continue;
                float local = position - child.m_SequencedPosition;
                float full = child.FullDuration;
                if (forward && (local < 0f || (local >= full && child.isComplete))) continue;
                if (!forward && !child.m_Started) continue;
                child.Goto(Mathf.Clamp(local, 0f, full));
            }
        }

        internal override void DoKill()
        {
            base.DoKill();
            foreach (Tween child in m_Children) child.DoKill();
        }
    }
}
