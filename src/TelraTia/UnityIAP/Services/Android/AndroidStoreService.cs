/*
 * Android base for store services: once the base has initialized with the store controller, it
 * confirms pending purchases. Restoring purchases is reported as succeeding at once. Subclasses
 * can supply an app-details URI; opening it first notifies AppDetailsOpened subscribers and then
 * launches the URL.
 */
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

namespace TelraTia.UnityIAP.Services.Android
{
    using Configurations;

    internal abstract class AndroidStoreService<TUnityConfiguration, TStoreConfiguration> : StoreService<TUnityConfiguration, TStoreConfiguration>
        where TUnityConfiguration : IStoreConfiguration
        where TStoreConfiguration : StoreServiceConfiguration
    {
        protected AndroidStoreService(IAPConfiguration config) : base(config) { }

        #region Events
        /// <summary>
        /// Subscribers are added to and removed from the private m_AppDetailsOpened event.
        /// </summary>
        public event System.Action AppDetailsOpened
        {
            add { m_AppDetailsOpened += value; }
            remove { m_AppDetailsOpened -= value; }
        }
        #endregion // Events

        #region FIELDS
        private event System.Action m_AppDetailsOpened;
        #endregion // FIELDS

        public override void OnInitialized(IStoreController controller, IExtensionProvider extensionProvider)
        {
            base.OnInitialized(controller, extensionProvider);
            // Runs after base.OnInitialized, so the base already holds the controller and
            // extension provider when pending purchases are confirmed.
            ConfirmPendingPurchases();
        }

        public override void RestorePurchases()
        {
            base.RestorePurchases();
            // On android, no purchases need to be restored
            OnPurchaseRestoreSucceeded();
        }

        public void OpenAppDetails()
        {
            string appDetailsUri = GetAppDetailsURI();
            // With a null or empty URI, which is the default, neither the event nor OpenURL
            // happens.
            if (!string.IsNullOrEmpty(appDetailsUri))
            {
                // Subscribers are notified before the URL is opened.
                m_AppDetailsOpened?.Invoke();
                UnityEngine.Application.OpenURL(appDetailsUri);
            }
        }

        protected virtual string GetAppDetailsURI()
        {
            return null;
        }
    }
}
