using UnityEngine;

/// <summary>
/// Base of the components that react to subjects.
/// </summary>
public abstract class Observer : MonoBehaviour, IObserver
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
