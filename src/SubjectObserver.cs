using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A component that is both a subject, with its own observers, and an observer of other subjects.
/// </summary>
public abstract class SubjectObserver : MonoBehaviour, ISubject, IObserver
{
    private readonly List<IObserver> m_Observers = new List<IObserver>();

    protected virtual void Start()
    {
    }

    protected virtual void OnDestroy()
    {
    }

    public virtual void OnNotify(ISubject aSubject, object aArgs)
    {
    }

    public void RegisterObserver(IObserver aObserver)
    {
        if (aObserver != null && !m_Observers.Contains(aObserver))
        {
            m_Observers.Add(aObserver);
        }
    }

    public void UnregisterObserver(IObserver aObserver)
    {
        m_Observers.Remove(aObserver);
    }

    public void NotifyObservers(object args = null)
    {
        foreach (IObserver observer in m_Observers.ToArray())
        {
            observer.OnNotify(this, args);
        }
    }
}
