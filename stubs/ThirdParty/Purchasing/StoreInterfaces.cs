// Stand-in for Unity IAP's store interfaces (Unity IAP, billing): the types the game names; the game calls none of their members, so nothing here can report a purchase.
namespace UnityEngine.Purchasing
{
    public interface IStoreController
    {
    }

    public interface IExtensionProvider
    {
    }
}

namespace UnityEngine.Purchasing.Extension
{
    public interface IStoreConfiguration
    {
    }
}
