// The namespace AdvertisementUtilities imports. Nothing the game calls lives in it, so it holds nothing.
namespace Budge.Utilities
{
}
