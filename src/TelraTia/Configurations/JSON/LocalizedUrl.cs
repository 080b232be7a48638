/*
 * Builds the URL key from the current system language, optionally narrowed by a custom locale.
 * UrlMap then returns that language's URL or falls back to the DEFAULT entry.
 */
namespace TelraTia.Configurations.JSON
{
    public class LocalizedUrl : UrlMap
    {
        const string DEBUG_TAG = "LocalizedUrl";

        protected override string GetKey()
        {
            string url = string.Empty;
            if (!LocalizationManager.IsInstanceNull)
            {
                // Determine key to use for this platform
                var language = LocalizationManager.Instance.CurrentSystemLanguage;
                url = LocalizationManager.Instance.GetLanguageCodeFromSystemLanguage(language, string.Empty);

                // The "code_locale" key is used only when the map holds it, so code "fr" with
                // locale "CA" tries "fr_CA" and otherwise uses "fr". Without a localization
                // manager the key is empty, and since Load never stores an empty key, the DEFAULT
                // entry is used.
                if (LocalizationManager.Instance.UseCustomLocale
                    && m_UrlMap.ContainsKey(url + "_" + LocalizationManager.Instance.CustomLocale))
                {
                    url = url + "_" + LocalizationManager.Instance.CustomLocale;
                }
            }

            return url;
        }
    }
}
