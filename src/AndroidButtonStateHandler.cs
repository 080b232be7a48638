using UnityEngine;

/// <summary>
/// Cancels all touches when the application is paused.
/// </summary>
public class AndroidButtonStateHandler : MonoBehaviour
{
    private void Awake()
    {
    }

    void OnApplicationPause()
    {
        // Drops any touch in progress so that none carry over across the pause.
        TouchManager.Instance.CancelAllTouches();
    }
}
