// Stand-in for DG.Tweening.Tween (DOTween): one timeline with delay, loops, ease and OnComplete, advanced each frame by the TweenManager.
using System;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        public TweenCallback onComplete;
        public Ease easeType;

        internal object m_Target;
        internal bool m_Active = true;
        internal UpdateType m_UpdateType;
        internal bool m_IsIndependentUpdate;
        internal float m_Duration;
        internal float m_Delay;
        internal float m_ElapsedDelay;
        internal int m_Loops = 1;
        internal LoopType m_LoopType;
        internal bool m_AutoKill = true;
        internal bool m_Started;
        internal Sequence m_SequenceParent;
        internal float m_SequencedPosition;
        private float m_FullPosition;

        internal Tween(float duration, Ease ease)
        {
            m_Duration = duration;
            easeType = ease;
            m_UpdateType = DOTween.defaultUpdateType;
            isPlaying = true;
            TweenManager.Add(this);
        }

        public bool isPlaying { get; internal set; }

        public bool isComplete { get; internal set; }

        /// <summary>The length of all loops; infinite for infinite loops.</summary>
        internal float FullDuration => m_Loops < 0 ? float.PositiveInfinity : m_Duration * m_Loops;

        /// <summary>Captures the start values, when the tween first plays after its delay.</summary>
        internal abstract void Startup();

        /// <summary>Applies the value at the given time within one loop (0..duration, already mirrored for a Yoyo loop).</summary>
        internal abstract void Apply(float time);

        /// <summary>One frame of a tween that is not inside a Sequence.</summary>
        internal void Advance(float deltaTime)
        {
            if (!m_Active || !isPlaying) return;
            if (m_ElapsedDelay < m_Delay)
            {
                m_ElapsedDelay += deltaTime;
                if (m_ElapsedDelay < m_Delay) return;
                deltaTime = m_ElapsedDelay - m_Delay;
                m_ElapsedDelay = m_Delay;
            }
            Goto(m_FullPosition + deltaTime);
        }

        /// <summary>Moves the tween to a position on its whole timeline (all loops), applying the value and firing OnComplete on arrival at the end.</summary>
        internal void Goto(float fullPosition)
        {
            if (!m_Active) return;
            if (m_Target is UnityEngine.Object target && UnityEngine.Object.IsNull(target))
            {
                // DOTween's safe mode: a tween whose target was destroyed is killed.
                DoKill();
                return;
            }
            if (!m_Started)
            {
                m_Started = true;
                if (!Safely(Startup)) return;
            }

            float full = FullDuration;
            bool complete = fullPosition >= full;
            if (complete) fullPosition = full;
            int previousLoop = LoopAt(m_FullPosition);
            int loop = complete ? m_Loops - 1 : LoopAt(fullPosition);
            m_FullPosition = fullPosition;

            // Crossing into a new loop: finish the loop before it first (this completes a Sequence's children).
            if (loop > previousLoop && m_Duration > 0f)
            {
                float loopEnd = IsMirrored(loop - 1) ? 0f : m_Duration;
                if (!Safely(() => Apply(loopEnd))) return;
            }

            float position = complete || m_Duration <= 0f ? m_Duration : fullPosition - loop * m_Duration;
            float time = IsMirrored(loop) ? m_Duration - position : position;
            if (!Safely(() => Apply(time))) return;

            bool wasComplete = isComplete;
            isComplete = complete;
            if (!complete || wasComplete) return;
            bool isRoot = m_SequenceParent == null;
            if (isRoot) isPlaying = false;
            TweenCallback callback = onComplete;
            if (callback != null)
            {
                try
                {
                    callback();
                }
                catch (Exception e)
                {
                    EngineLoop.Report(e);
                }
            }
            if (isRoot && m_AutoKill) DoKill();
        }

        /// <summary>Goes to the end (firing OnComplete); nothing for infinite loops.</summary>
        internal void DoComplete()
        {
            if (!m_Active || m_Loops < 0) return;
            m_ElapsedDelay = m_Delay;
            Goto(FullDuration);
        }

        internal virtual void DoKill()
        {
            m_Active = false;
            isPlaying = false;
            TweenManager.Remove(this);
        }

        private int LoopAt(float fullPosition) => m_Duration > 0f ? (int)(fullPosition / m_Duration) : 0;

        private bool IsMirrored(int loop) => m_LoopType == LoopType.Yoyo && loop % 2 == 1;

        /// <summary>Runs the game's setter; if it throws, the tween is killed (DOTween's safe mode) and the error reported.</summary>
        private bool Safely(Action step)
        {
            try
            {
                step();
                return true;
            }
            catch (Exception e)
            {
                EngineLoop.Report(e);
                DoKill();
                return false;
            }
        }
    }

    public abstract class Tweener : Tween
    {
        internal Tweener(object target, float duration) : base(duration, DOTween.DEFAULT_EASE_TYPE)
        {
            m_Target = target;
        }

        /// <summary>The eased 0..1 ratio (may overshoot for Back and Elastic) at a time within one loop.</summary>
        internal float EasedRatio(float time)
        {
            if (m_Duration <= 0f) return 1f;
            return Core.Easing.EaseManager.Evaluate(easeType, null, time, m_Duration, DOTween.DEFAULT_OVERSHOOT, DOTween.DEFAULT_PERIOD);
        }
    }
}
