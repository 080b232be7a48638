// Stand-in for Unity IAP's product types (Unity IAP, billing): products as the billing knows them.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum ProductType
    {
        Consumable,
        NonConsumable,
        Subscription
    }

    /// <summary>How the game answers a paid purchase: given and done, or kept pending until it confirms it.</summary>
    public enum PurchaseProcessingResult
    {
        Complete,
        Pending
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type)
        {
            this.id = id;
            this.type = type;
        }

        public string id { get; }

        public ProductType type { get; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
        }

        public ProductDefinition definition { get; }

        /// <summary>Whether the billing holds a receipt for it: an owned non-consumable, or a purchase not yet confirmed.</summary>
        public bool hasReceipt { get; internal set; }
    }

    public class ProductCollection
    {
        private readonly Dictionary<string, Product> m_Products = new Dictionary<string, Product>();

        internal ProductCollection(IEnumerable<Product> products)
        {
            foreach (Product product in products)
            {
                m_Products[product.definition.id] = product;
            }
        }

        public Product[] all => new List<Product>(m_Products.Values).ToArray();

        public Product WithID(string id)
        {
            Product product;
            m_Products.TryGetValue(id, out product);
            return product;
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct)
        {
            this.purchasedProduct = purchasedProduct;
        }

        public Product purchasedProduct { get; }
    }
}
