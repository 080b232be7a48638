using System.Globalization;
using TelraTia.UnityIAP;
using TelraTia.UnityIAP.Products;
using UnityEngine;

namespace TelraTia.StoreFront
{
    /// <summary>
    /// A store button bound to one in-app product: shows its price, buys it when pressed, and is disabled (with the
    /// "owned" checkmark) while the product cannot be bought.
    /// </summary>
    public class StoreBuyButton : MonoBehaviour
    {
        #region Constants
        private const string PRICE_FORMAT = "${0}";
        #endregion

        #region SerializedFields
        [SerializeField]
        protected StorePackController m_PackController;
        [SerializeField]
        protected UIButton m_Button;
        [SerializeField]
        protected StorePriceTag m_PriceTagText;
        [SerializeField]
        protected GameObject m_Checkmark;
        [SerializeField]
        private GameObject m_SaleTag;
        #endregion

        #region Unity Lifecycle
        protected virtual void Awake()
        {
            m_Button.ButtonFiredResponse += OnBuyButtonFired;
            SingletonComponent<Store>.Instance.PurchaseSucceeded += OnPurchaseSucceeded;
        }

        protected virtual void Start()
        {
            SetupBuyButton(gameObject.name);
        }

        protected virtual void OnDestroy()
        {
            if (m_Button != null)
            {
                m_Button.ButtonFiredResponse -= OnBuyButtonFired;
            }

            if (!SingletonComponent<Store>.IsInstanceNull)
            {
                SingletonComponent<Store>.Instance.PurchaseSucceeded -= OnPurchaseSucceeded;
            }
        }
        #endregion

        /// <summary>
        /// Binds the button to the product of the given pack: its price, and whether it can be bought.
        /// </summary>
        protected void SetupBuyButton(string productName)
        {
            m_PackController.PackName = productName;
            StoreProduct product = SingletonComponent<Store>.Instance.GetProduct(m_PackController.ProductID);

            m_PriceTagText.SetText(product != null ? string.Format(PRICE_FORMAT, product.Price.ToString("0.00", CultureInfo.InvariantCulture)) : string.Empty);
            // No sales server: nothing is on sale.
            ToggleSaleTagVisibility(false);
            ToggleButtonVisibility(product != null && !IsOwned(product));
        }

        protected virtual void ToggleButtonVisibility(bool isEnabled)
        {
            if (m_Button != null) m_Button.SetEnabled(isEnabled);
            if (m_Checkmark != null) m_Checkmark.SetActive(!isEnabled);
        }

        protected virtual void ToggleSaleTagVisibility(bool isOnSale)
        {
            if (m_SaleTag != null) m_SaleTag.SetActive(isOnSale);
        }

        private static bool IsOwned(StoreProduct product)
        {
            return product.Type == StoreProduct.eType.NonConsumable && product.IsPurchased;
        }

        private void OnBuyButtonFired()
        {
            SingletonComponent<Store>.Instance.Purchase(m_PackController.ProductID);
        }

        private void OnPurchaseSucceeded(StoreProduct product)
        {
            if (product.ID == m_PackController.ProductID)
            {
                ToggleButtonVisibility(!IsOwned(product));
            }
        }
    }
}
