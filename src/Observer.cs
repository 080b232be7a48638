using UnityEngine;

/// <summary>
/// Base of the components that react to subjects: it observes the subjects its prefab lists from Start until it
/// is destroyed.
/// </summary>
public abstract class Observer : MonoBehaviour, IObserver
{
    [SerializeField] private MonoBehaviour[] m_Subjects = new MonoBehaviour[0];

    protected virtual void Start()
    {
        foreach (MonoBehaviour subject in m_Subjects)
        {
            if (subject is ISubject)
            {
                ((ISubject)subject).RegisterObserver(this);
            }
        }
    }

    protected virtual void OnDestroy()
    {
        foreach (MonoBehaviour subject in m_Subjects)
        {
            if (subject != null && subject is ISubject)
            {
                ((ISubject)subject).UnregisterObserver(this);
            }
        }
    }

    public virtual void OnNotify(ISubject aSubject, object aArgs)
    {
    }
}
