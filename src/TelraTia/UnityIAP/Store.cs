using System;
using System.Collections.Generic;
using TelraTia.UnityIAP.Configurations;
using TelraTia.UnityIAP.Products;
using TelraTia.UnityIAP.Services.Android.GooglePlay;
using UnityEngine;

namespace TelraTia.UnityIAP
{
    /// <summary>
    /// The game's in-app store: the configured products, their purchases through the platform's billing, and the
    /// restore of owned products. A purchase the game started is given at once when it is paid
    /// (<see cref="PurchaseSucceeded"/>); one paid while the game waited for none (left from an earlier session)
    /// stays pending until <see cref="GivePendingPurchases"/>.
    /// </summary>
    public class Store : SingletonComponent<Store>
    {
        #region Constants
        private const string DEBUG_TAG = "Store";
        #endregion

        #region Events
        public event Action<StoreProduct> PurchaseSucceeded;
        public event Action<StoreProduct> PurchaseTransactionStarted;
        public event Action PurchaseRestoreSucceeded;
        #endregion

        #region Fields
        private readonly Dictionary<string, StoreProduct> m_Products = new Dictionary<string, StoreProduct>();
        private readonly List<StoreProduct> m_PendingPurchases = new List<StoreProduct>();
        private readonly HashSet<string> m_Transactions = new HashSet<string>();
        private GooglePlayStoreService m_Service;
        #endregion

        #region Properties
        /// <summary>
        /// The paid purchases that wait to be given to the player.
        /// </summary>
        public List<StoreProduct> PendingPurchases
        {
            get { return m_PendingPurchases; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// The product with the given id; null when the store does not sell it.
        /// </summary>
        public StoreProduct GetProduct(string id)
        {
            StoreProduct product;
            m_Products.TryGetValue(id, out product);
            return product;
        }

        /// <summary>
        /// Starts the purchase of a product with the billing; <see cref="PurchaseSucceeded"/> follows once it is paid.
        /// </summary>
        public void Purchase(string productId)
        {
            StoreProduct product = GetProduct(productId);
            if (product == null)
            {
                Debudge.LogErrorFormat(DEBUG_TAG, "No product {0} to purchase.", productId);
                return;
            }

            m_Transactions.Add(productId);
            if (PurchaseTransactionStarted != null)
            {
                PurchaseTransactionStarted(product);
            }

            m_Service.InitiatePurchase(product);
        }

        /// <summary>
        /// Gives the pending purchases: each one is announced through <see cref="PurchaseSucceeded"/>, then confirmed.
        /// </summary>
        public void GivePendingPurchases()
        {
            foreach (StoreProduct product in m_PendingPurchases.ToArray())
            {
                m_PendingPurchases.Remove(product);
                Debudge.LogFormat(DEBUG_TAG, "Pending purchase of {0} given.", product.ID);
                if (PurchaseSucceeded != null)
                {
                    PurchaseSucceeded(product);
                }
            }

            m_Service.OnPendingPurchasesGiven();
        }
        #endregion

        #region Service Callbacks
        internal void OnServiceInitialized()
        {
            // Owned products are known once they are restored.
            m_Service.RestorePurchases();
        }

        /// <summary>
        /// A purchase is paid: given at once if the game started it (true), else kept pending (false).
        /// </summary>
        internal bool OnPurchasePaid(StoreProduct product)
        {
            if (!m_Transactions.Remove(product.ID))
            {
                Debudge.LogFormat(DEBUG_TAG, "Purchase of {0} paid outside a transaction: kept pending.", product.ID);
                if (!m_PendingPurchases.Contains(product))
                {
                    m_PendingPurchases.Add(product);
                }

                return false;
            }

            Debudge.LogFormat(DEBUG_TAG, "Purchase of {0} succeeded.", product.ID);
            product.IsPurchased = true;
            if (PurchaseSucceeded != null)
            {
                PurchaseSucceeded(product);
            }

            return true;
        }

        internal void OnPurchaseRestoreSucceeded()
        {
            if (PurchaseRestoreSucceeded != null)
            {
                PurchaseRestoreSucceeded();
            }
        }
        #endregion

        #region Initialization
        protected override void Initialize()
        {
            base.Initialize();
            DontDestroyOnLoad(gameObject);

            IAPConfiguration config = ScriptableObject.CreateInstance<IAPConfiguration>();
            config.Load();
            foreach (IAPConfiguration.ProductData data in config.Products)
            {
                m_Products[data.ID] = new StoreProduct(data.ID, data.Type, data.Price);
            }

            m_Service = new GooglePlayStoreService(config);
            m_Service.Initialize();
        }
        #endregion
    }
}
