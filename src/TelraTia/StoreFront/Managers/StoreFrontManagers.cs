// The namespace CustomStoreView and HardCurrencyStoreButton import. Nothing they call lives in it, so it holds nothing.
namespace TelraTia.StoreFront.Managers
{
}
