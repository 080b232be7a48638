using System;
using UnityEngine;

/// <summary>
/// One node of a <see cref="Context"/> state machine. It runs while it is the context's current state; once done,
/// the context moves to <see cref="GetNextStateId"/>.
/// </summary>
public abstract class State : MonoBehaviour, IObserver
{
    public const string CAR_STATE_TAG = "STATE";

    protected Context m_CurrentContext;
    protected Action<State> m_OnStateBegin;
    protected bool m_IsRunning;
    protected bool m_IsDone;

    public string StateId { get; set; }

    public Context CurrentContext
    {
        get { return m_CurrentContext; }
        set { m_CurrentContext = value; }
    }

    /// <summary>
    /// Called once when the state ends.
    /// </summary>
    public Action OnStateDone { get; set; }

    public bool IsDone
    {
        get { return m_IsDone; }
    }

    protected virtual void Awake()
    {
    }

    protected virtual void OnDestroy()
    {
    }

    public virtual void OnBegin()
    {
        m_IsRunning = true;
        m_IsDone = false;

        if (m_OnStateBegin != null)
        {
            m_OnStateBegin(this);
        }
    }

    public virtual void OnEnd()
    {
        m_IsRunning = false;

        if (OnStateDone != null)
        {
            Action onDone = OnStateDone;
            OnStateDone = null;
            onDone();
        }
    }

    public virtual void UpdateState()
    {
    }

    public virtual void LateUpdateState()
    {
    }

    public virtual string GetNextStateId()
    {
        return null;
    }

    public virtual void OnNotify(ISubject aSubject, object aArgs)
    {
    }
}
