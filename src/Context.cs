using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// A state machine whose states are the <see cref="State"/> components on it and its children. It updates the
/// current state every frame, moves to the next state when the current one is done, and notifies its observers.
/// </summary>
public abstract class Context : Subject
{
    protected IEnumerable<State> m_States = new State[0];
    protected State m_CurrentState;

    public State CurrentState
    {
        get { return m_CurrentState; }
    }

    protected virtual void Awake()
    {
        m_States = GetComponentsInChildren<State>(true);

        foreach (State state in m_States)
        {
            state.CurrentContext = this;
        }
    }

    protected virtual void OnDestroy()
    {
    }

    protected virtual void Update()
    {
        if (m_CurrentState == null)
        {
            return;
        }

        m_CurrentState.UpdateState();

        if (m_CurrentState != null && m_CurrentState.IsDone)
        {
            string nextStateId = m_CurrentState.GetNextStateId();
            if (nextStateId != null)
            {
                SetCurrentState(nextStateId);
            }
        }
    }

    protected virtual void LateUpdate()
    {
        if (m_CurrentState != null)
        {
            m_CurrentState.LateUpdateState();
        }
    }

    public State GetState(string stateId)
    {
        return m_States.FirstOrDefault(state => state.StateId == stateId);
    }

    /// <summary>
    /// Ends the current state and begins the one with the given id (none for null).
    /// </summary>
    public virtual void SetCurrentState(string stateId)
    {
        State nextState = stateId == null ? null : GetState(stateId);

        if (stateId != null && nextState == null)
        {
            Debug.LogWarning(string.Format("{0} has no state {1}.", GetType().Name, stateId));
        }

        State previousState = m_CurrentState;
        m_CurrentState = nextState;

        if (previousState != null)
        {
            previousState.OnEnd();
        }

        if (nextState != null && m_CurrentState == nextState)
        {
            nextState.OnBegin();
        }
    }
}
