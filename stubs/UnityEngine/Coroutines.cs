// Stand-in for Unity's coroutines and yield instructions (Unity engine): a coroutine runs to its first yield
// when started, then resumes in the frame phase that its yield asks for (see EngineLoop).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private float m_WaitUntilTime = -1f;

        public WaitForSecondsRealtime(float time) { waitTime = time; }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0f) m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
                if (!wait) m_WaitUntilTime = -1f;
                return wait;
            }
        }

        public override void Reset() { m_WaitUntilTime = -1f; }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; } = true;
        public float progress => isDone ? 1f : 0f;
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }

        private Action<AsyncOperation> m_Completed;

        public event Action<AsyncOperation> completed
        {
            add { if (isDone) value(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }

        internal void Complete()
        {
            isDone = true;
            m_Completed?.Invoke(this);
            m_Completed = null;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum eWait { NextFrame, Seconds, FixedUpdate, EndOfFrame, Custom, Routine, Async }

        private readonly MonoBehaviour m_Owner;
        private readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal eWait m_Wait;
        internal float m_ResumeTime;
        internal IEnumerator m_Custom;
        internal Coroutine m_WaitingFor;
        internal AsyncOperation m_Async;
        internal int m_ResumeFrame;
        internal bool m_Done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            Root = routine;
            m_Stack.Push(routine);
            EngineLoop.s_Coroutines.Add(this);
        }

        internal IEnumerator Root { get; }
        internal string MethodName => Root.GetType().Name.TrimStart('<').Split('>')[0];

        internal void Stop()
        {
            if (m_Done) return;
            m_Done = true;
            m_Owner.m_Coroutines.Remove(this);
            EngineLoop.s_Coroutines.Remove(this);
        }

        /// <summary>Whether the coroutine may resume in the given phase now.</summary>
        internal bool IsReady(eWait phase)
        {
            if (m_Done) return false;
            switch (m_Wait)
            {
                case eWait.NextFrame: return phase == eWait.NextFrame && Time.frameCount > m_ResumeFrame;
                case eWait.Seconds: return phase == eWait.NextFrame && Time.time >= m_ResumeTime && Time.frameCount > m_ResumeFrame;
                case eWait.FixedUpdate: return phase == eWait.FixedUpdate;
                case eWait.EndOfFrame: return phase == eWait.EndOfFrame;
                case eWait.Custom: return phase == eWait.NextFrame && Time.frameCount > m_ResumeFrame && !m_Custom.MoveNext();
                case eWait.Routine: return m_WaitingFor.m_Done;
                case eWait.Async: return phase == eWait.NextFrame && Time.frameCount > m_ResumeFrame && m_Async.isDone;
            }
            return false;
        }

        /// <summary>Runs the coroutine until its next yield.</summary>
        internal void Advance()
        {
            while (!m_Done)
            {
                if (Object.IsNull(m_Owner))
                {
                    Stop();
                    return;
                }
                IEnumerator top = m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Stop();
                    EngineLoop.Report(e);
                    return;
                }
                if (!moved)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0)
                    {
                        Stop();
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                m_ResumeFrame = Time.frameCount;
                switch (current)
                {
                    case null:
                        m_Wait = eWait.NextFrame;
                        return;
                    case WaitForSeconds w:
                        m_Wait = eWait.Seconds;
                        m_ResumeTime = Time.time + w.m_Seconds;
                        return;
                    case WaitForFixedUpdate _:
                        m_Wait = eWait.FixedUpdate;
                        return;
                    case WaitForEndOfFrame _:
                        m_Wait = eWait.EndOfFrame;
                        return;
                    case Coroutine other:
                        m_Wait = eWait.Routine;
                        m_WaitingFor = other;
                        if (other.m_Done) continue;
                        return;
                    case AsyncOperation op:
                        m_Wait = eWait.Async;
                        m_Async = op;
                        return;
                    case CustomYieldInstruction custom:
                        if (!custom.keepWaiting) continue;
                        m_Wait = eWait.Custom;
                        m_Custom = custom;
                        return;
                    case IEnumerator nested:
                        m_Stack.Push(nested);
                        continue;
                    default:
                        m_Wait = eWait.NextFrame;
                        return;
                }
            }
        }
    }
}
