using UnityEngine;

/// <summary>
/// A component that is both a subject, with its own observers, and an observer of other subjects.
/// </summary>
public abstract class SubjectObserver : Subject, IObserver
{
    protected virtual void Start()
    {
    }

    protected virtual void OnDestroy()
    {
    }

    public virtual void OnNotify(ISubject aSubject, object aArgs)
    {
    }
}
