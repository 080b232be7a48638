// Stand-in for SwrveComponent (Swrve analytics and remote-config SDK, with the project's additions): the scene's Swrve object; never initialised, it records and serves nothing.
using System;
using UnityEngine;

public class SwrveComponent : MonoBehaviour
{
    private static SwrveComponent s_Instance;

    /// <summary>Raised when the SDK has initialised from its server, which the stand-in never does.</summary>
    public static Action m_OnSwrveInitialized;

    public SwrveSDK SDK;

    /// <summary>The SwrveComponent of the scene; null (with an error, as the SDK logs) when the scene holds none.</summary>
    public static SwrveComponent Instance
    {
        get
        {
            if (s_Instance == null)
            {
                s_Instance = FindObjectOfType<SwrveComponent>();
                if (s_Instance == null) Debug.LogError("There needs to be one active SwrveComponent script on a GameObject in your scene.");
            }
            return s_Instance;
        }
    }

    public static bool IsInstanceNull => s_Instance == null && FindObjectOfType<SwrveComponent>() == null;

    public bool IsInitialized => SDK != null && SDK.Initialised;

    private void Awake()
    {
        SDK = new SwrveSDK();
    }
}
