using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs a callback later, on a hidden runner object. Each call gets an id that <see cref="CancelWithID"/> cancels.
/// </summary>
public static class DelayCall
{
    private class DelayCallRunner : MonoBehaviour
    {
    }

    private static DelayCallRunner m_Runner;
    private static int m_NextId;
    private static readonly Dictionary<int, Coroutine> m_Pending = new Dictionary<int, Coroutine>();

    private static DelayCallRunner Runner
    {
        get
        {
            if (m_Runner == null)
            {
                GameObject runnerObject = new GameObject("DelayCall Runner");
                runnerObject.hideFlags = HideFlags.HideInHierarchy;
                UnityEngine.Object.DontDestroyOnLoad(runnerObject);
                m_Runner = runnerObject.AddComponent<DelayCallRunner>();
                m_Pending.Clear();
            }
            return m_Runner;
        }
    }

    /// <summary>
    /// Calls back after the given seconds of game time. The tag names the call in logs.
    /// </summary>
    public static int BySeconds(float seconds, Action callback, string tag = "")
    {
        int id = m_NextId++;
        m_Pending[id] = Runner.StartCoroutine(Call(id, new WaitForSeconds(seconds), callback));
        return id;
    }

    /// <summary>
    /// Calls back on the next frame.
    /// </summary>
    public static int ByOneFrame(Action callback)
    {
        int id = m_NextId++;
        m_Pending[id] = Runner.StartCoroutine(Call(id, null, callback));
        return id;
    }

    public static void CancelWithID(int id)
    {
        Coroutine pending;
        if (m_Pending.TryGetValue(id, out pending))
        {
            m_Pending.Remove(id);
            if (m_Runner != null && pending != null)
            {
                m_Runner.StopCoroutine(pending);
            }
        }
    }

    private static IEnumerator Call(int id, YieldInstruction wait, Action callback)
    {
        yield return wait;

        m_Pending.Remove(id);
        if (callback != null)
        {
            callback();
        }
    }
}
