/// <summary>
/// A lazy plain singleton for data managers: created and initialized on the first use of <see cref="Instance"/>.
/// </summary>
public class Singleton<T> where T : class, new()
{
    private static T m_Instance;

    public static T Instance
    {
        get
        {
            if (m_Instance == null)
            {
                m_Instance = new T();

                Singleton<T> singleton = m_Instance as Singleton<T>;
                if (singleton != null)
                {
                    singleton.Initialize();
                }
            }

            return m_Instance;
        }
    }

    public static bool IsInstanceNull
    {
        get { return m_Instance == null; }
    }

    /// <summary>
    /// Creates the instance now rather than on its first use.
    /// </summary>
    public static void PrewarmInstance()
    {
        if (m_Instance == null)
        {
            T instance = Instance;
        }
    }

    protected virtual void Initialize()
    {
    }

    public virtual void Clear()
    {
    }
}
