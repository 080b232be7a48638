using UnityEngine;

namespace Budge.Advertisements
{
    /// <summary>
    /// This class organizes and centralizes the multiple locations names for ads.
    /// The id strings are used to locate rules and analytics for ad network requests.
    /// </summary>
    public static class AdvertisementLocationName
    {
        /// <summary>
        /// Renaming a value changes the key sent to ad rules and analytics, and rules keyed on the
        /// old string would stop matching.
        /// </summary>
        public const string INTRO_VIDEO = "IntroVideo";
        public const string LAUNCH = "Launch";
        public const string MAIN_MENU = "MainMenu";
        public const string HOME_BUTTON = "HomeButton";
        public const string IN_GAME = "InGame";
        public const string PARENT = "Parent";
        public const string PAYOFF = "Payoff";
        public const string ACTIVITY = "Activity";
        public const string MOREAPPS = "MoreApps";
        public const string REWARD = "Reward";
        public const string DEFAULT = "Default";


    }
}
