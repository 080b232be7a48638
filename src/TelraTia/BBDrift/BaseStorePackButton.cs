/*
 * Buy button for a store pack that uses its GameObject name both as the localization key for its
 * title and as the product ID it reacts to. InitializePack runs from Awake and subscribes to the
 * store's PurchaseSucceeded event, and OnDestroy unsubscribes. A matching, purchased product runs
 * the overridable OnPurchase and then saves the game.
 */
using TelraTia.BBDrift.GameEvents;
using TelraTia.StoreFront;
using TelraTia.UnityIAP;
using TelraTia.UnityIAP.Products;
using UnityEngine;

namespace TelraTia.BBDrift
{
    /// <summary>
    /// The base class for store packs. This will handle the title.
    /// </summary>
    public class BaseStorePackButton : StoreBuyButton
    {
        public decimal Price
        {
            get
            {
                // Falls back to 0.01 when the store singleton is gone, no pack controller is set,
                // or the store has no product for the controller's ID.
                if (!SingletonComponent<Store>.IsInstanceNull && m_PackController != null)
                {
                    StoreProduct product = SingletonComponent<Store>.Instance.GetProduct(m_PackController.ProductID);

                    if (product != null)
                    {
                        return product.Price;
                    }
                }

                return (decimal)0.01;
            }
        }

        [SerializeField] protected BoundedText m_Title;

        protected override void Awake()
        {
            base.Awake();
            InitializePack();
        }
  
        protected virtual void InitializePack()
        {
            if (m_Title != null)
            {
                m_Title.UpdateText(LocalizationManager.Instance.GetLocalizedString(gameObject.name));
            }

            // Note: There will at most be one pack open at a time. So this will get called only once.
            SingletonComponent<Store>.Instance.PurchaseSucceeded -= OnGeneralPurchaseSucceeded;
            SingletonComponent<Store>.Instance.PurchaseSucceeded += OnGeneralPurchaseSucceeded;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (!SingletonComponent<Store>.IsInstanceNull)
            {
                SingletonComponent<Store>.Instance.PurchaseSucceeded -= OnGeneralPurchaseSucceeded;
            }
        }

        /// <summary>
        /// The base behaviour records that the user made a purchase. An override that skips the
        /// base call loses that record.
        /// </summary>
        protected virtual void OnPurchase(StoreProduct product)
        {
            Singleton<UserPropertyTracking>.Instance.UserMadePurchase();
        }

        private void OnGeneralPurchaseSucceeded(StoreProduct product)
        {
            // Every pack button hears every success, so this filter keeps each button to its own
            // product.
            if (product != null && product.ID == gameObject.name && product.IsPurchased)
            {
                OnPurchase(product);
                SaveManager.Instance.Save();
            }
        }
    }
}
