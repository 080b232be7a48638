using System.Collections.Generic;
using TelraTia.UnityIAP.Configurations;
using TelraTia.UnityIAP.Products;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;

namespace TelraTia.UnityIAP.Services
{
    /// <summary>
    /// A platform's store service over Unity IAP: registers the configured products with the billing, starts their
    /// purchases and hands each paid purchase to the <see cref="Store"/>. A purchase that the store does not give at
    /// once stays pending with the billing until the player has been given it, then it is confirmed.
    /// </summary>
    public abstract class StoreService<TUnityConfiguration, TStoreConfiguration> : IStoreListener
        where TUnityConfiguration : IStoreConfiguration
        where TStoreConfiguration : StoreServiceConfiguration
    {
        #region Fields
        private readonly IAPConfiguration m_Config;
        private readonly List<Product> m_PendingPurchases = new List<Product>();
        private IStoreController m_Controller;
        #endregion

        protected StoreService(IAPConfiguration config)
        {
            m_Config = config;
        }

        #region Public Methods
        /// <summary>
        /// Registers the configured products with the billing and initialises it.
        /// </summary>
        internal void Initialize()
        {
            ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            foreach (IAPConfiguration.ProductData product in m_Config.Products)
            {
                builder.AddProduct(product.ID, product.Type == StoreProduct.eType.NonConsumable ? ProductType.NonConsumable : ProductType.Consumable);
            }

            UnityPurchasing.Initialize(this, builder);
        }

        internal void InitiatePurchase(StoreProduct product)
        {
            m_Controller.InitiatePurchase(product.ID);
        }

        /// <summary>
        /// Confirms with the billing the pending purchases the player has now been given.
        /// </summary>
        internal void OnPendingPurchasesGiven()
        {
            ConfirmPendingPurchases();
        }

        public virtual void OnInitialized(IStoreController controller, IExtensionProvider extensionProvider)
        {
            m_Controller = controller;
            SingletonComponent<Store>.Instance.OnServiceInitialized();
        }

        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            StoreProduct product = SingletonComponent<Store>.Instance.GetProduct(e.purchasedProduct.definition.id);
            if (SingletonComponent<Store>.Instance.OnPurchasePaid(product))
            {
                return PurchaseProcessingResult.Complete;
            }

            m_PendingPurchases.Add(e.purchasedProduct);
            return PurchaseProcessingResult.Pending;
        }

        /// <summary>
        /// Reads again which non-consumables the billing holds a receipt for.
        /// </summary>
        public virtual void RestorePurchases()
        {
            foreach (Product billingProduct in m_Controller.products.all)
            {
                StoreProduct product = SingletonComponent<Store>.Instance.GetProduct(billingProduct.definition.id);
                if (product.Type == StoreProduct.eType.NonConsumable && billingProduct.hasReceipt && !m_PendingPurchases.Contains(billingProduct))
                {
                    product.IsPurchased = true;
                }
            }
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Confirms the pending purchases that the store no longer holds, the player having been given them.
        /// </summary>
        protected void ConfirmPendingPurchases()
        {
            foreach (Product billingProduct in m_PendingPurchases.ToArray())
            {
                StoreProduct product = SingletonComponent<Store>.Instance.GetProduct(billingProduct.definition.id);
                if (!SingletonComponent<Store>.Instance.PendingPurchases.Contains(product))
                {
                    m_Controller.ConfirmPendingPurchase(billingProduct);
                    m_PendingPurchases.Remove(billingProduct);
                    product.IsPurchased = true;
                }
            }
        }

        protected void OnPurchaseRestoreSucceeded()
        {
            SingletonComponent<Store>.Instance.OnPurchaseRestoreSucceeded();
        }
        #endregion
    }
}
