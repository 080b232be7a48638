using UnityEngine;

/// <summary>
/// A scene singleton. <see cref="Instance"/> is the live component: the one that registered in Awake, else one
/// found in the scene, else one created on a new GameObject. <see cref="Initialize"/> runs once, from Awake.
/// </summary>
public abstract class SingletonComponent<T> : MonoBehaviour, IObserver where T : MonoBehaviour
{
    private static T m_Instance;

    private bool m_IsInitialized;

    public static T Instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = FindObjectOfType<T>();

                if (m_Instance == null)
                {
                    m_Instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
            }

            return m_Instance;
        }
    }

    public static bool IsInstanceNull
    {
        get { return m_Instance == null; }
    }

    protected virtual void Awake()
    {
        if (m_Instance != null && m_Instance != this)
        {
            Debug.LogWarning(string.Format("A second {0} was destroyed: it is a singleton.", typeof(T).Name));
            Destroy(gameObject);
            return;
        }

        m_Instance = this as T;

        if (!m_IsInitialized)
        {
            m_IsInitialized = true;
            Initialize();
        }
    }

    protected virtual void Initialize()
    {
    }

    protected virtual void OnDestroy()
    {
        if (m_Instance == this)
        {
            m_Instance = null;
        }
    }

    public virtual void OnNotify(ISubject aSubject, object aArgs)
    {
    }
}
