namespace TelraTia.UnityIAP.Products
{
    /// <summary>
    /// One product of the store: its id, its kind, its price, and whether its purchase is completed.
    /// </summary>
    public class StoreProduct
    {
        #region Sub-Types
        public enum eType
        {
            Consumable,
            NonConsumable
        }
        #endregion

        public StoreProduct(string id, eType type, decimal price)
        {
            ID = id;
            Type = type;
            Price = price;
        }

        #region Properties
        public string ID { get; private set; }

        public eType Type { get; private set; }

        public decimal Price { get; private set; }

        /// <summary>
        /// True once a purchase of it is completed with the billing: a non-consumable stays owned. A pending purchase
        /// (paid while no transaction of the game waited for it) counts once it has been given and confirmed.
        /// </summary>
        public bool IsPurchased { get; internal set; }
        #endregion
    }
}
