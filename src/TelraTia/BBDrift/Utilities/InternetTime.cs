using System;
using UnityEngine;

namespace TelraTia.BBDrift.Utilities
{
    public static class InternetTime
    {
        #region CONSTS ================================================================================================

        private const float SECONDS_BETWEEN_INTERNET_CALLS = 10;
        /// <summary>
        /// Passed on as milliseconds, so this is 3 seconds.
        /// </summary>
        private const float INTERNET_REQUEST_TIMEOUT_MILLISECONDS = 3000;
        #endregion

        #region STATIC PROPERTIES =====================================================================================

        private static DateTime m_LastInternetTime = new DateTime();
        private static DateTime m_LastDeviceTime = new DateTime();
        private static bool m_RequestActive = false;
        private static Action<DateTime, Exception> m_CurrentCallback = null;
        #endregion

        #region METHODS ===============================================================================================

        /// <summary>
        /// Async request the time to a time server. 
        /// </summary>
        /// <param name="callback">delegate called after the server returns back a result or time out.</param>
        public static void AsyncGetInternetTime(Action<DateTime, Exception> callback)
        {
            TimeSpan diff = DateTime.Now.Subtract(m_LastDeviceTime);
            
            Debudge.Log($"local diff = : {diff}");
            
            // A new request goes out only when none is in flight and at least 10 seconds of device
            // time have passed since the last sync. A negative difference, from the clock moving
            // backwards, also triggers one. Before the first sync, the default m_LastDeviceTime
            // makes the difference huge, so a request is sent.
            if (!m_RequestActive && (diff.TotalSeconds < 0 || diff.TotalSeconds >= SECONDS_BETWEEN_INTERNET_CALLS))
            {
                Debudge.Log("requesting internet time");
                m_RequestActive = true;
                // Only one callback is held. A call made while a request is active gets the
                // estimate straight away instead of waiting.
                m_CurrentCallback = callback;
                NTPTime.RequestInternetTime(OnTimeUpdatedFromInternet, OnRequestTimeOut, INTERNET_REQUEST_TIMEOUT_MILLISECONDS);
            }
            else
            {
                Debudge.Log("returning added up internet time");
                // use time elapsed from last known internet time
                bool hasSynced = m_LastDeviceTime != new DateTime();
                // Before any sync the estimate is built on the default DateTime, so the returned
                // date has no real meaning. The exception flags this case.
                callback(m_LastInternetTime.Add(diff), hasSynced ? null : new Exception("Internet Time has not been received yet. Returned LastInternetTime (remote) plus time since LastDeviceTime (local).")); // an error is only reported when no previous internet datetime exists
            }
        }
        #endregion

        #region METHODS - PRIVATE =====================================================================================

        /// <summary>
        /// When the internet time was successfully requested. 
        /// </summary>
        /// <param name="internetTime"></param>
        private static void OnTimeUpdatedFromInternet(DateTime internetTime)
        {
            m_RequestActive = false;

            m_LastInternetTime = internetTime;
            // The device time at receipt anchors all later estimates.
            m_LastDeviceTime = DateTime.Now;
            
            m_CurrentCallback(internetTime, null);
            m_CurrentCallback = null;
        }

        /// <summary>
        /// When the internet time could not be successfully requested within the allowed amount of time.
        /// </summary>
        private static void OnRequestTimeOut()
        {
            m_RequestActive = false;

            TimeSpan diff = DateTime.Now.Subtract(m_LastDeviceTime);
            DateTime closeDate = m_LastInternetTime.Add(diff);
            
            // A timeout still returns an estimate. m_LastDeviceTime is left unchanged, so the next
            // call requests again.
            m_CurrentCallback(closeDate, new Exception("Internet Time Request has timed out. Returned LastInternetTime (remote) plus time since LastDeviceTime (local)."));
            m_CurrentCallback = null;
        }
        #endregion
    }
}
