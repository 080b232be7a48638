using TelraTia.UnityIAP.Configurations;
using UnityEngine.Purchasing.Extension;

namespace TelraTia.UnityIAP.Services.Android.GooglePlay
{
    /// <summary>
    /// The store service of the Google Play build, the game's platform.
    /// </summary>
    internal sealed class GooglePlayStoreService : AndroidStoreService<IStoreConfiguration, StoreServiceConfiguration>
    {
        public GooglePlayStoreService(IAPConfiguration config) : base(config) { }
    }
}
