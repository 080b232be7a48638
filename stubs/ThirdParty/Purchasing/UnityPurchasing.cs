// Stand-in for Unity IAP's billing (Unity IAP, billing): no payment can be made here. The billing initialises and
// lists the products it is given, but a purchase it starts is never paid: it answers unpaid and calls nothing back.
// Only a test's own call to StandInStore.CompletePurchase pays a purchase. As Unity IAP does, it keeps the receipts of
// owned non-consumables and delivers again, at each initialisation, the purchases the game left pending; it keeps them
// for one device (one Application.persistentDataPath), as a store account on that device would.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public class StandardPurchasingModule : IPurchasingModule
    {
        private static readonly StandardPurchasingModule s_Instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return s_Instance;
        }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> m_Products = new List<ProductDefinition>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            m_Products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>Initialises at once with the builder's products, then delivers again the purchases left pending.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            StandInStore.Initialize(listener, builder);
        }
    }

    /// <summary>
    /// The billing's memory on this device, and the one entry for tests: <see cref="CompletePurchase"/>. Nothing in the
    /// game or in the start calls it.
    /// </summary>
    public static class StandInStore
    {
        private static string s_Device;
        private static IStoreListener s_Listener;
        private static Controller s_Controller;
        private static readonly HashSet<string> s_Receipts = new HashSet<string>();
        private static readonly List<string> s_Pending = new List<string>();

        /// <summary>
        /// For tests only: the player pays for the product. The game's store listener is given the purchase; if it
        /// keeps it pending, the billing delivers it again at the next initialisation until the game confirms it.
        /// </summary>
        public static void CompletePurchase(string productId)
        {
            ForgetOtherDevice();
            Product product = s_Controller != null ? s_Controller.products.WithID(productId) : null;
            if (product == null)
            {
                Debug.LogError(string.Format("Unity IAP: no initialised product {0} to pay for.", productId));
                return;
            }

            Debug.Log(string.Format("Unity IAP: purchase of {0} paid.", productId));
            product.hasReceipt = true;
            if (product.definition.type != ProductType.Consumable)
            {
                s_Receipts.Add(productId);
            }

            Deliver(product);
        }

        internal static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            ForgetOtherDevice();

            var products = new List<Product>();
            foreach (ProductDefinition definition in builder.m_Products)
            {
                products.Add(new Product(definition)
                {
                    hasReceipt = s_Receipts.Contains(definition.id) || s_Pending.Contains(definition.id)
                });
            }

            s_Listener = listener;
            s_Controller = new Controller(new ProductCollection(products));
            listener.OnInitialized(s_Controller, new Extensions());

            foreach (string productId in s_Pending.ToArray())
            {
                s_Pending.Remove(productId);
                Product product = s_Controller.products.WithID(productId);
                if (product != null)
                {
                    Deliver(product);
                }
            }
        }

        private static void Deliver(Product product)
        {
            PurchaseProcessingResult result = s_Listener.ProcessPurchase(new PurchaseEventArgs(product));
            if (result == PurchaseProcessingResult.Pending)
            {
                if (!s_Pending.Contains(product.definition.id))
                {
                    s_Pending.Add(product.definition.id);
                }
            }
            else if (product.definition.type == ProductType.Consumable)
            {
                product.hasReceipt = false;
            }
        }

        private static void ForgetOtherDevice()
        {
            if (s_Device != Application.persistentDataPath)
            {
                s_Device = Application.persistentDataPath;
                s_Listener = null;
                s_Controller = null;
                s_Receipts.Clear();
                s_Pending.Clear();
            }
        }

        private class Controller : IStoreController
        {
            public Controller(ProductCollection products)
            {
                this.products = products;
            }

            public ProductCollection products { get; }

            // No billing: the payment sheet never completes, so the purchase stays unpaid.
            public void InitiatePurchase(string productId)
            {
                Debug.Log(string.Format("Unity IAP: purchase of {0} started; it stays unpaid (no billing).", productId));
            }

            public void ConfirmPendingPurchase(Product product)
            {
                s_Pending.Remove(product.definition.id);
                if (product.definition.type == ProductType.Consumable)
                {
                    product.hasReceipt = false;
                }
            }
        }

        private class Extensions : IExtensionProvider
        {
        }
    }
}
