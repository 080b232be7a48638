using System;
using UnityEngine;

/// <summary>
/// The native bridge: device uptime and OS popups.
/// </summary>
public static class Utils
{
    /// <summary>
    /// Seconds since the device started (it keeps counting when the device clock is changed).
    /// </summary>
    public static long GetDeviceUptime()
    {
        return Environment.TickCount64 / 1000L;
    }

    /// <summary>
    /// There are no OS popups here: the popup is logged and answered as dismissed with its button.
    /// </summary>
    public static void ShowNativePopup(string title, string message, string button, string otherButton, INativePopupListener listener, bool cancelable)
    {
        Debug.Log(string.Format("Native popup: {0} - {1} [{2}]", title, message, button));

        if (listener != null)
        {
            listener.OnNativePopupCancel("0");
        }
    }
}
