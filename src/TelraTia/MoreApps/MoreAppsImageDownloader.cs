namespace TelraTia.MoreApps
{
    /// <summary>
    /// The app icons downloaded from the maker's server. Stand-in: that server cannot be reached, so there are none.
    /// </summary>
    public static class MoreAppsImageDownloader
    {
        public static int GetNumberOfAvailableAppIcons()
        {
            return 0;
        }
    }
}
