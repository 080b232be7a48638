/*
 * Returns ValidatedTime.UtcTime, but falls back to local DateTime.Now when its year is before
 * DEFAULT_YEAR.
 */
using System;
using TelraTia.Utilities;

public static class ValidatedTimeHelper
{
    private const int DEFAULT_YEAR = 2018;

    public static DateTime CurrentTime {
        get {
            DateTime utc = ValidatedTime.UtcTime;
            if (utc.Year < DEFAULT_YEAR) {
                return DateTime.Now;
            }
            return utc;
        }
    }
}
