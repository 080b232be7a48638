/*
 * Grants the content of purchases that the store reports as succeeded while the pending-purchases
 * view is loaded. OnViewLoaded attaches OnPurchaseSucceeded to the store's PurchaseSucceeded event
 * and OnViewClosed detaches it, so products are handled only between those two calls.
 */
using System;
using System.Collections.Generic;
using TelraTia;
using TelraTia.UnityIAP;
using TelraTia.UnityIAP.Products;
using TelraTia.UnityIAP.UI.Views;
using TelraTia.BBDrift;

public class CustomPendingPurchasesView : PendingPurchasesView
{
    public override void OnViewLoaded(Dictionary<string, object> parameters)
    {
        base.OnViewLoaded(parameters);

        // Removing before adding keeps a single subscription even if the view is loaded again
        // without being closed.
        SingletonComponent<Store>.Instance.PurchaseSucceeded -= OnPurchaseSucceeded;
        SingletonComponent<Store>.Instance.PurchaseSucceeded += OnPurchaseSucceeded;
    }

    protected override void OnViewClosed()
    {
        base.OnViewClosed();
        SingletonComponent<Store>.Instance.PurchaseSucceeded -= OnPurchaseSucceeded;
    }

    public void OnPurchaseSucceeded(StoreProduct product)
    {
        // Products whose ID contains neither text are credited as currency packs, and
        // non-consumables among them also unlock a character. IDs containing COIN but not
        // FASTER_FUEL match neither branch and get nothing here.
        if(!(product.ID.Contains("COIN") || product.ID.Contains("FASTER_FUEL")))
        {
            PurchaseUtilities.PurchaseCurrencyPack(product, "PendingPurchase");

            if (product.Type == StoreProduct.eType.NonConsumable)
            {
                PurchaseUtilities.UnlockCharacter(PurchaseUtilities.GetCharacterCarFromStorePack(product));
            }
        }
        else if(product.ID.Contains("FASTER_FUEL"))
        {
            Singleton<UpsellController>.Instance.FasterFuelPurchaseDate = DateTime.Now;
            Singleton<TelraTia.BBDrift.Configs.FuelDataManager>.Instance.FuelObserver.StartFasterRefuel(FuelRewardObserver.eTimerType.PURCHASE_TIMER_BOOST);
        }
    }
}
