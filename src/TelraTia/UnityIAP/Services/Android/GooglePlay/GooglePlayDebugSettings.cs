/*
 * Reads the "clear purchases" flag from ConfigurationManager, initializing its instance first if
 * it reports none, with false passed as the fallback value.
 */
using TelraTia.UnityIAP.Services;

namespace TelraTia.UnityIAP.Services.Android.GooglePlay
{
    internal static class GooglePlayDebugSettings
    {
        /// <summary>
        /// There is no caching, so each read of this property queries ConfigurationManager again.
        /// </summary>
        public static bool IsClearPurchasesEnabled
        {
            get { return GetIsClearPurchasesEnabled(); }
        }

        private static bool GetIsClearPurchasesEnabled()
        {
            bool isEnabled = false;

            if (ConfigurationManager.IsInstanceNull)
            {
                ConfigurationManager.Instance.Initialize();
            }

            isEnabled = ConfigurationManager.Instance.GetBoolValue(
                ConfigurationManagerKeys.IS_CLEAR_PURCHASES_ENABLED,
                isEnabled);

            return isEnabled;
        }

        private static class ConfigurationManagerKeys
        {
            public const string IS_CLEAR_PURCHASES_ENABLED = "IsClearPurchasesEnabled";
        }
    }
}
