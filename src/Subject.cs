using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A MonoBehaviour that keeps a list of observers and notifies them.
/// </summary>
public class Subject : MonoBehaviour, ISubject
{
    private readonly List<IObserver> m_Observers = new List<IObserver>();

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
