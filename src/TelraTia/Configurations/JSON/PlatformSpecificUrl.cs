/*
 * Resolves a URL by platform name. GetKey returns the GOOGLEPLAY key, so Url yields that entry, or
 * the DEFAULT entry when it is absent.
 */
namespace TelraTia.Configurations.JSON
{
    using UnityEngine;

    public class PlatformSpecificUrl : UrlMap
    {
        #region Platforms

        private static class Platforms
        {
            public const string AMAZON = "AMAZON";
            public const string GOOGLEPLAY = "GOOGLEPLAY";
            public const string IOS = "IOS";
            public const string TVOS = "TVOS";
            public const string SAMSUNG = "SAMSUNG";
        }

        #endregion

        protected override string GetKey()
        {
            string url = DEFAULT_KEY;

            url = Platforms.GOOGLEPLAY;
            
            return url;
        }
    }
}
