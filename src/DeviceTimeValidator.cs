using UnityEngine;
using System;

public class DeviceTimeValidator : MonoBehaviour
{
    /// <summary>
    /// Keep this below the backstop timer's duration so the request's own timeout reports first.
    /// </summary>
    private const float INTERNET_TIME_TIMEOUT = 2.0f;
    private const int NUM_INTERNET_TIME_REQUEST_FAILS = 3;

    private static readonly DateTime INVALID_SERVER_TIME = new DateTime(1900, 1, 1, 0, 0, 0);
    /// <summary>
    /// Offset drift beyond two hours either way counts as tampering; a stored offset of 0:10 and a
    /// new one of 2:15 differ by 2:05 and trip it.
    /// </summary>
    private static readonly TimeSpan SERVER_TIME_MARGIN_OF_ERROR = new TimeSpan(2, 0, 0);
    /// <summary>
    /// Marks that no server offset has been stored yet; it is matched by equality in
    /// ValidateWithServerTime.
    /// </summary>
    private static readonly TimeSpan DEFAULT_UNSET_TIMESPAN = new TimeSpan(99, 9, 9, 9);

    private static class SaveManagerKeys
    {
        public const string LAST_KNOWN_DEVICE_TIME = "LastKnownDeviceTime";
        public const string LAST_KNOWN_DEVICE_UPTIME = "LastKnownDeviceUptime";
        public const string LAST_KNOWN_SERVER_TIME_OFFSET = "LastKnownServerTimeOffset";
    }

    /// <summary>
    /// The backstop runs 0.1 s past the 2 s request timeout and only fires when no request callback
    /// arrived.
    /// </summary>
    private Timer m_InternetTimeoutTimer = new Timer(INTERNET_TIME_TIMEOUT + 0.1f, false);
    private DateTime m_LastKnownDeviceTime = DateTime.MinValue;
    private TimeSpan m_LastKnownServerTimeOffset = DEFAULT_UNSET_TIMESPAN;
    private Action m_OnDeviceTimeModified;
    private bool m_IsDeviceTimeModified = false;
    private int m_NumInternetTimeRequests = 0;
    private bool m_RequestPending = false;
    private bool m_HasCharacterSelectLoaded = false;
    private long m_LastKnownDeviceUptime = 0;

    public event Action OnDeviceTimeModified
    {
        add
        {
            m_OnDeviceTimeModified += value;
        }

        remove
        {
            m_OnDeviceTimeModified -= value;
        }
    }

    /// <summary>
    /// Focus and unpause can both fire on resume; m_RequestPending stops the second call from
    /// starting a parallel request.
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
        	ValidateDeviceTime();
		}
    }

    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus == false)
        {
            ValidateDeviceTime();
        }
    }

	void Awake()
	{
		// Kept across scene loads so the baselines and any pending request survive scene changes.
		DontDestroyOnLoad(this.gameObject);

        LoadSavedValues();
    }

    void Update()
    {
        m_InternetTimeoutTimer.Update();
    }

    public void OnCharacterSelectLoaded()
    {
        if (m_HasCharacterSelectLoaded == false)
        {
            m_HasCharacterSelectLoaded = true;
            ValidateDeviceTime();
        }
    }


    // At the start of certain key points in the game, we check the device time.
    //  If the user has tampered with it, we modify it back to what they should
    //  have played.
    void ValidateDeviceTime()
    {
        // Focus and unpause events before character select loads are ignored.
        if (m_HasCharacterSelectLoaded == false)
        {
            return;
        }

        // Each validation gets a fresh allowance of three server attempts.
        m_NumInternetTimeRequests = 0;

        RequestInternetTime();
    }

    void LoadSavedValues()
    {
        SaveManager saveManager = SaveManager.Instance;

        // Load saved values.
        DateTime.TryParse(saveManager.Load(SaveManagerKeys.LAST_KNOWN_DEVICE_TIME, DateTime.MinValue.ToString()),
                          out m_LastKnownDeviceTime);
        // A failed parse leaves 0 or DateTime.MinValue, which the check below treats as having no
        // baseline; a saved uptime above the current one means uptime restarted since the save.
        Int64.TryParse(SaveManager.Instance.Load(SaveManagerKeys.LAST_KNOWN_DEVICE_UPTIME, (0L).ToString()),
                       out m_LastKnownDeviceUptime);
        TimeSpan.TryParse(SaveManager.Instance.Load(SaveManagerKeys.LAST_KNOWN_SERVER_TIME_OFFSET, DEFAULT_UNSET_TIMESPAN.ToString()),
                          out m_LastKnownServerTimeOffset);
        
        // We should always store this date as a valid date time, and be somewhere in the past.  If it is not,
        //  we prune it and reset.
        if (m_LastKnownDeviceUptime == 0L ||
            m_LastKnownDeviceUptime > GetDeviceUptime() ||
            m_LastKnownDeviceTime == DateTime.MinValue)
        {
            // Update the device time here in case the use tampering was done when they played unsigned
            //  (if you are doing an upgrade).
            SaveCurrentTime();
        }

    }

    private void ValidateWithUptime()
    {
        // The flag is never cleared in this class, so once set, uptime checks stop for the
        // session.
        if (m_IsDeviceTimeModified)
        {
            return;
        }

        // Both elapsed values are compared as seconds since the last save; if the wall clock
        // advanced 3600 while uptime advanced 600, the 3000 gap exceeds the one-second tolerance.
        Int64 elapsedTimeUptime = GetDeviceUptime() - m_LastKnownDeviceUptime;

        Int64 elapsedTimeDeviceTime = (Int64) ((DateTime.Now - m_LastKnownDeviceTime).TotalSeconds);

        if (Mathf.Abs(elapsedTimeUptime - elapsedTimeDeviceTime) > 1.0f)
        {
            m_IsDeviceTimeModified = true;

            // By updating the device time to now, we can "reset" the original timestamp,
            //  and not cause issues until the user restarts the game or the device.
            SaveCurrentTime();

            if (m_OnDeviceTimeModified != null)
            {
                m_OnDeviceTimeModified();
            }
        }
    }

    private void SaveCurrentTime()
    {
        m_LastKnownDeviceTime = DateTime.Now;
        m_LastKnownDeviceUptime = GetDeviceUptime();

        // Update and save.
        SaveManager.Instance.Save(SaveManagerKeys.LAST_KNOWN_DEVICE_TIME, m_LastKnownDeviceTime.ToString());
        SaveManager.Instance.Save(SaveManagerKeys.LAST_KNOWN_DEVICE_UPTIME, m_LastKnownDeviceUptime.ToString());
    }

    private Int64 GetDeviceUptime()
    {
        Int64 uptime = 0L;

        uptime = Utils.GetDeviceUptime();
        
        return uptime;
    }

    private void RequestInternetTime()
    {
        // Safeguard against multiple time requests.
        if (m_RequestPending)
        {
            return;
        }

        // Attempt to validate with our servers a few times.
        m_NumInternetTimeRequests++;

        // At most three attempts per validation, and only while online; otherwise the uptime check
        // decides.
        if (m_NumInternetTimeRequests <= NUM_INTERNET_TIME_REQUEST_FAILS &&
            BudgeInternetReachability.Instance.IsInternetReachable == true)
        {
            m_RequestPending = true;

            // The timer callback is reassigned on every attempt, before the timer starts.
            m_InternetTimeoutTimer.m_OnDone = OnInternetTimeFailed;
            
            m_InternetTimeoutTimer.Start();

            NTPTime.RequestInternetTime(OnInternetTimeReceived, OnInternetTimedOut, INTERNET_TIME_TIMEOUT);
        }
        else
        {
            // Could not validate against our time clock - so use the previous uptimes to validate.
            //  If both tests fail, validation fails.
            if (BudgeInternetReachability.Instance.IsInternetReachable == false)
            {
                // While offline, the server check is retried when reachability changes.
                BudgeInternetReachability.Instance.RegisterCallback(OnInternetReachabilityChanged);
            }

            ValidateWithUptime();
        }
    }


    void OnInternetTimeReceived(DateTime internetTime)
    {
        // Stopping the backstop first keeps OnInternetTimeFailed from retrying this same attempt.
        m_InternetTimeoutTimer.Stop();
        m_RequestPending = false;
        // A 1900-01-01 or default time is not a usable reply; the retry uses up one attempt.
        if (internetTime != INVALID_SERVER_TIME &&
            internetTime != DateTime.MinValue &&
            internetTime != default(DateTime))
        {
            // This offset stays constant while the device clock is untouched; moving the clock
            // three hours ahead shifts it by minus three hours.
            TimeSpan currentServerTimeOffset = internetTime.ToLocalTime() - DateTime.Now;

            ValidateWithServerTime(currentServerTimeOffset);
        }
        else
        {
            RequestInternetTime();
        }

    }
    
    void OnInternetTimedOut()
    {
        m_InternetTimeoutTimer.Stop();
        m_RequestPending = false;
        
        // If we failed, just try again.
        RequestInternetTime();
    }

    void OnInternetTimeFailed()
    {
        m_RequestPending = false;
        // Gives the attempt back, so backstop timeouts do not count toward the three-attempt
        // limit.
        m_NumInternetTimeRequests -= 1;

        // we failed while checking the time, try again
        RequestInternetTime();
    }

    void ValidateWithServerTime(TimeSpan currentServerTimeOffset)
    {
        // With no stored offset there is nothing to compare, so only the uptime check runs this
        // time.
        if (m_LastKnownServerTimeOffset == DEFAULT_UNSET_TIMESPAN)
        {
            ValidateWithUptime();
        }
        else
        {
            // Compare the difference between the previous server offset and the current server offset.
            // If the difference is greater than the margin of error, the device time must have been altered.
            TimeSpan timeSpanDifference = currentServerTimeOffset - m_LastKnownServerTimeOffset;

            if (timeSpanDifference > SERVER_TIME_MARGIN_OF_ERROR ||
                timeSpanDifference < -SERVER_TIME_MARGIN_OF_ERROR)
            {
                m_IsDeviceTimeModified = true;

                if (m_OnDeviceTimeModified != null)
                {
                    m_OnDeviceTimeModified();
                }
            }
        }
        
        // No matter what, store some information for the next time we validate.
        SaveCurrentTime();
        
        // The new offset is stored after the comparison, even when tampering was flagged, so the
        // next check compares against it.
        m_LastKnownServerTimeOffset = currentServerTimeOffset;
        SaveManager.Instance.Save(SaveManagerKeys.LAST_KNOWN_SERVER_TIME_OFFSET, m_LastKnownServerTimeOffset.ToString());
    }

    void OnInternetReachabilityChanged(bool isReachable)
    {
        RequestInternetTime();
    }
}
