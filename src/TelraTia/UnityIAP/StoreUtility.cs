using TelraTia.UnityIAP.Products;

namespace TelraTia.UnityIAP
{
    /// <summary>
    /// Shortcuts over the <see cref="Store"/>.
    /// </summary>
    public static class StoreUtility
    {
        /// <summary>
        /// Whether a purchase of the product is completed (an owned non-consumable stays so).
        /// </summary>
        public static bool IsProductPurchased(string productId)
        {
            StoreProduct product = SingletonComponent<Store>.Instance.GetProduct(productId);
            return product != null && product.IsPurchased;
        }
    }
}
