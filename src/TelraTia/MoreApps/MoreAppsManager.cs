namespace TelraTia.MoreApps
{
    /// <summary>
    /// The "more apps" cross-promotion button, which shows the maker's other apps with icons downloaded from the
    /// maker's server. That server cannot be reached here (stand-in): no icon is ever downloaded, so there is no app
    /// to show and the button never appears.
    /// </summary>
    public class MoreAppsManager : SingletonComponent<MoreAppsManager>
    {
        public bool IsImagesDownloading { get; private set; }

        /// <summary>
        /// Would show the button made from the prefab at the given location; with no app icon, nothing appears.
        /// </summary>
        public void ShowMoreAppsButton(string location, string prefabPath, object data = null)
        {
        }

        public void HideMoreAppsButton()
        {
        }

        public void HideMoreAppsButtonImmediately(bool immediately)
        {
        }

        /// <summary>
        /// Asks the maker's server for the app icons. Stand-in: no network, so the download ends at once, empty.
        /// </summary>
        public void InitiateDownload()
        {
            IsImagesDownloading = false;
        }
    }
}
