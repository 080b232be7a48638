using System;

namespace TelraTia.Utilities
{
    /// <summary>
    /// The UTC time validated by the time server. There is no time server here, so the time is never validated and
    /// stays DateTime.MinValue (ValidatedTimeHelper then falls back to the device time).
    /// </summary>
    public static class ValidatedTime
    {
        public static DateTime UtcTime
        {
            get { return DateTime.MinValue; }
        }
    }
}
