// Stand-in for Unity IAP's store interfaces (Unity IAP, billing): the listener the game's store service implements,
// the controller it buys through and the extension types it names. The billing itself is in UnityPurchasing.cs.
namespace UnityEngine.Purchasing
{
    /// <summary>What Unity IAP calls back: initialisation, then each paid purchase.</summary>
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);

        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
    }

    /// <summary>The initialised billing: its products, the purchases it starts and the pending ones it confirms.</summary>
    public interface IStoreController
    {
        ProductCollection products { get; }

        void InitiatePurchase(string productId);

        void ConfirmPendingPurchase(Product product);
    }

    public interface IExtensionProvider
    {
    }

    public interface IPurchasingModule
    {
    }
}

namespace UnityEngine.Purchasing.Extension
{
    public interface IStoreConfiguration
    {
    }
}
