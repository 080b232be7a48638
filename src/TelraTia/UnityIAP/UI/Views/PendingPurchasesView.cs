using System.Collections.Generic;
using TelraTia.UnityIAP.Products;
using TMPro;
using UnityEngine;

namespace TelraTia.UnityIAP.UI.Views
{
    /// <summary>
    /// The popup that shows the purchases paid while the game waited for none (left from an earlier session) and,
    /// once open, gives them to the player through the <see cref="Store"/>.
    /// </summary>
    public class PendingPurchasesView : View
    {
        #region SerializedFields
        [SerializeField]
        private TextMeshPro m_PurchasesText;
        #endregion

        protected override void OnViewOpened()
        {
            base.OnViewOpened();

            Store store = SingletonComponent<Store>.Instance;
            List<string> names = new List<string>();
            foreach (StoreProduct product in store.PendingPurchases)
            {
                names.Add(LocalizationManager.Instance.GetLocalizedString(product.ID));
            }

            m_PurchasesText.text = string.Join("\n", names);
            store.GivePendingPurchases();
        }
    }
}
