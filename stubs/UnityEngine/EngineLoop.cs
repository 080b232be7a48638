// Stand-in for the Unity engine's player loop: steps one frame in Unity's order (Start, FixedUpdate and
// WaitForFixedUpdate, Update, coroutines and Invoke, LateUpdate, WaitForEndOfFrame, end-of-frame destroys).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    internal static class EngineLoop
    {
        private sealed class PendingInvoke
        {
            public MonoBehaviour Target;
            public string Method;
            public float Time;
            public float Repeat;
        }

        private static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<PendingInvoke> s_Invokes = new List<PendingInvoke>();
        private static readonly List<Object> s_DestroyQueue = new List<Object>();
        private static readonly List<KeyValuePair<Object, float>> s_TimedDestroys = new List<KeyValuePair<Object, float>>();
        internal static readonly List<Exception> s_Exceptions = new List<Exception>();

        /// <summary>Callbacks that the stand-in's own systems (tweens, physics) hook into a frame phase.</summary>
        internal static event Action<float> FixedStepHooks;
        internal static event Action UpdateHooks;
        internal static event Action LateUpdateHooks;
        internal static event Action ResetHooks;

        internal static void Register(MonoBehaviour mb) => s_Behaviours.Add(mb);

        internal static void Unregister(MonoBehaviour mb) => s_Behaviours.Remove(mb);

        internal static void Report(Exception e)
        {
            s_Exceptions.Add(e);
            Debug.LogException(e);
        }

        internal static void QueueDestroy(Object obj) => s_DestroyQueue.Add(obj);

        internal static void ScheduleDestroy(Object obj, float at) => s_TimedDestroys.Add(new KeyValuePair<Object, float>(obj, at));

        internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat)
            => s_Invokes.Add(new PendingInvoke { Target = target, Method = method, Time = Time.time + delay, Repeat = repeat });

        internal static void CancelInvokes(MonoBehaviour target, string method)
            => s_Invokes.RemoveAll(i => ReferenceEquals(i.Target, target) && (method == null || i.Method == method));

        internal static bool IsInvoking(MonoBehaviour target, string method)
            => s_Invokes.Any(i => ReferenceEquals(i.Target, target) && (method == null || i.Method == method));

        private static void ForEachBehaviour(string message, bool needStarted)
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (Object.IsNull(mb) || !mb.isActiveAndEnabled) continue;
                if (needStarted && !mb.m_Started) continue;
                Messages.Send(mb, message, null);
            }
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour mb in s_Behaviours.ToArray())
            {
                if (mb.m_Started || Object.IsNull(mb) || !mb.isActiveAndEnabled) continue;
                mb.m_Started = true;
                Messages.Send(mb, "Start", null);
            }
        }

        private static void ResumeCoroutines(Coroutine.eWait phase)
        {
            foreach (Coroutine c in s_Coroutines.ToArray())
            {
                if (c.IsReady(phase)) c.Advance();
            }
        }

        internal static void Step(float deltaTime)
        {
            Time.s_FrameCount++;
            Time.s_UnscaledDeltaTime = deltaTime;
            Time.s_UnscaledTime += deltaTime;
            Time.s_Realtime += deltaTime;
            Time.s_DeltaTime = Mathf.Min(deltaTime, Time.maximumDeltaTime) * Time.timeScale;
            Time.s_Time += Time.s_DeltaTime;

            RunStarts();

            while (Time.timeScale > 0f && Time.s_FixedTime + Time.fixedDeltaTime <= Time.s_Time + 1E-5f)
            {
                Time.s_FixedTime += Time.fixedDeltaTime;
                Time.s_FixedUnscaledTime += Time.fixedDeltaTime / Time.timeScale;
                Time.s_InFixedStep = true;
                try
                {
                    RunStarts();
                    ForEachBehaviour("FixedUpdate", true);
                    FixedStepHooks?.Invoke(Time.fixedDeltaTime);
                    ResumeCoroutines(Coroutine.eWait.FixedUpdate);
                }
                finally
                {
                    Time.s_InFixedStep = false;
                }
            }

            RunStarts();
            ForEachBehaviour("Update", true);
            Guard(UpdateHooks);
            ResumeCoroutines(Coroutine.eWait.NextFrame);
            RunInvokes();
            ForEachBehaviour("LateUpdate", true);
            Guard(LateUpdateHooks);
            ResumeCoroutines(Coroutine.eWait.EndOfFrame);
            ProcessDestroys();
        }

        private static void Guard(Action hooks)
        {
            if (hooks == null) return;
            try
            {
                hooks();
            }
            catch (Exception e)
            {
                Report(e);
            }
        }

        private static void RunInvokes()
        {
            foreach (PendingInvoke invoke in s_Invokes.ToArray())
            {
                if (Time.time < invoke.Time || !s_Invokes.Contains(invoke)) continue;
                if (Object.IsNull(invoke.Target))
                {
                    s_Invokes.Remove(invoke);
                    continue;
                }
                if (invoke.Repeat > 0f) invoke.Time += invoke.Repeat;
                else s_Invokes.Remove(invoke);
                Messages.Invoke(invoke.Target, invoke.Method, null, false);
            }
        }

        internal static void ProcessDestroys()
        {
            foreach (var timed in s_TimedDestroys.ToArray())
            {
                if (Time.time >= timed.Value)
                {
                    s_TimedDestroys.Remove(timed);
                    Object.Destroy(timed.Key);
                }
            }
            while (s_DestroyQueue.Count > 0)
            {
                Object[] queue = s_DestroyQueue.ToArray();
                s_DestroyQueue.Clear();
                foreach (Object obj in queue)
                {
                    if (!obj.m_IsDestroyed) obj.DestroyNow();
                }
            }
        }

        internal static void Reset()
        {
            foreach (GameObject go in GameObject.s_All.ToArray())
            {
                if (!go.m_IsDestroyed && go.transform.parent == null) go.DestroyNow();
            }
            GameObject.s_All.Clear();
            foreach (ScriptableObject so in ScriptableObject.s_All.ToArray()) so.DestroyNow();
            ScriptableObject.s_All.Clear();
            s_Behaviours.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_DestroyQueue.Clear();
            s_TimedDestroys.Clear();
            s_Exceptions.Clear();
            SceneManagement.SceneManager.Reset();
            Time.Reset();
            ResetHooks?.Invoke();
        }
    }
}
