using System;
using UnityEngine;

/// <summary>
/// Tells whether the internet is reachable (Application.internetReachability) and calls the registered callbacks
/// with the new state when it changes.
/// </summary>
public class BudgeInternetReachability : SingletonComponent<BudgeInternetReachability>
{
    private Action<bool> m_OnReachabilityChanged;
    private bool m_WasReachable;

    public bool IsInternetReachable
    {
        get { return Application.internetReachability != NetworkReachability.NotReachable; }
    }

    protected override void Initialize()
    {
        base.Initialize();

        m_WasReachable = IsInternetReachable;
    }

    public void RegisterCallback(Action<bool> callback)
    {
        m_OnReachabilityChanged -= callback;
        m_OnReachabilityChanged += callback;
    }

    public void UnRegisterCallback(Action<bool> callback)
    {
        m_OnReachabilityChanged -= callback;
    }

    private void Update()
    {
        bool isReachable = IsInternetReachable;
        if (isReachable != m_WasReachable)
        {
            m_WasReachable = isReachable;

            if (m_OnReachabilityChanged != null)
            {
                m_OnReachabilityChanged(isReachable);
            }
        }
    }
}
