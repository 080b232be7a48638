using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Asks an NTP server for the time. No NTP server can be reached here: every request times out, and
/// <c>onTimeout</c> is called once the timeout (in milliseconds, real time) has passed.
/// </summary>
public static class NTPTime
{
    private class NTPTimeRunner : MonoBehaviour
    {
    }

    private static NTPTimeRunner m_Runner;

    private static NTPTimeRunner Runner
    {
        get
        {
            if (m_Runner == null)
            {
                GameObject runnerObject = new GameObject("NTPTime Runner");
                runnerObject.hideFlags = HideFlags.HideInHierarchy;
                UnityEngine.Object.DontDestroyOnLoad(runnerObject);
                m_Runner = runnerObject.AddComponent<NTPTimeRunner>();
            }
            return m_Runner;
        }
    }

    /// <param name="onTime">called with the server's UTC time when it answers.</param>
    /// <param name="onTimeout">called when the server has not answered within the timeout.</param>
    /// <param name="timeout">milliseconds.</param>
    public static void RequestInternetTime(Action<DateTime> onTime, Action onTimeout, float timeout)
    {
        Runner.StartCoroutine(WaitForTimeout(onTimeout, timeout / 1000f));
    }

    private static IEnumerator WaitForTimeout(Action onTimeout, float seconds)
    {
        yield return new WaitForSecondsRealtime(seconds);

        if (onTimeout != null)
        {
            onTimeout();
        }
    }
}
