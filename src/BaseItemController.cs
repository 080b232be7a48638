using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the scroll controllers: a subject that tells its observers, with an <see cref="eNotifyState"/>,
/// when a scroll starts, finishes or rests on an item.
/// </summary>
public abstract class BaseItemController : MonoBehaviour, ISubject
{
    public enum eNotifyState
    {
        ITEM_SNAPPED,
        SCROLL_STARTED,
        SCROLL_FINISHED
    }

    private readonly List<IObserver> m_Observers = new List<IObserver>();

    #region ISubject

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

    #endregion
}
