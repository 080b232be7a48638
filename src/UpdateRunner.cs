/*
 * Creates one hidden, scene-persistent UpdateRunner before the first scene loads, or reuses one
 * already found. It forwards its Unity Update and LateUpdate calls to the static events, so code
 * that is not a component can run every frame.
 */
using UnityEngine;

public class UpdateRunner : MonoBehaviour
{
    private const string GAMEOBJECT_NAME = "Update Runner";

    private static UpdateRunner m_Instance;

    public static event UpdateDelegate UpdateCallback;
    public static event UpdateDelegate LateUpdateCallback;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void CreateInstance()
    {
        if (m_Instance == null)
        {
            m_Instance = FindObjectOfType<UpdateRunner>();
            if (m_Instance == null)
            {
                var obj = new GameObject(GAMEOBJECT_NAME);
                m_Instance = obj.AddComponent<UpdateRunner>();
                obj.hideFlags = HideFlags.HideInHierarchy;
                DontDestroyOnLoad(obj);
            }
        }
    }

    private void Update()
    {
        // The null check skips frames with no subscribers, since invoking a null delegate throws.
        if (UpdateCallback != null)
        {
            UpdateCallback();
        }
    }

    private void LateUpdate()
    {
        if (LateUpdateCallback != null)
        {
            LateUpdateCallback();
        }
    }

    public delegate void UpdateDelegate();
}
