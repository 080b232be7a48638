using Budge.Advertisements;
using Budge.Utilities;
using UnityEngine;

using TelraTia.BBDrift;

using PlayerProfile = TelraTia.BBDrift.PlayerInsights.PlayerProfile;
using AdWatchStatus = TelraTia.BBDrift.PlayerInsights.eAdWatchStatus;

/// <summary>
/// Static checks that decide whether interstitials may be forced and whether any ad can be shown
/// right now.
/// </summary>
public static class AdvertisementUtilities
{
  private const int MIN_LOOPS_BETWEEN_ADS = 0;

  public static bool ShouldShowInterstitials()
  {
    bool isInternetReachable = BudgeInternetReachability.Instance.IsInternetReachable;
    bool isAdSkipper = Singleton<PlayerProfile>.Instance.CurrentPlayerProfile.AdWatchStatus == AdWatchStatus.SKIPPER;

    var adConfig = Singleton<UpsellController>.Instance.LoopsBetweenForcedAds;
    // Floors the configured gap at MIN_LOOPS_BETWEEN_ADS, so a negative config is treated as 0.
    var minLoopsBetweenAds = Mathf.Max(MIN_LOOPS_BETWEEN_ADS, adConfig);
    bool enoughLoopsSinceLastAd = Singleton<GameStatistics>.Instance.LoopsSinceAds >= minLoopsBetweenAds;

    // Forced interstitials go only to players whose status is SKIPPER, and only while online with
    // enough loops since the last ad.
    return isInternetReachable && isAdSkipper && enoughLoopsSinceLastAd;
  }

  public static bool CanShowAds()
  {
    bool isInternetReachable = BudgeInternetReachability.Instance.IsInternetReachable;
    bool hasAdCached = AdvertisementHelper.HasSuccessfullyCachedAnAd;

    // An underage player in the checked country blocks ads even when one is cached.
    hasAdCached &= !IsUnderageInSpecifiedCountry();

    return isInternetReachable && hasAdCached;
  }

  /// <summary>
  /// Determines if the player should be considered underage for ad purposes.
  /// If the user is underage, the app cannot show ads, and should offer other ways to get that content.
  /// </summary>
  /// <returns>True when the user's country requires this sort of legal check and the user is underage.</returns>
  private static bool IsUnderageInSpecifiedCountry()
  {
    // Only the CA country code triggers the age check; any other code returns false.
    if (DataServerClient.Instance.ClientCountryCode.CompareTo("CA") == 0)
    {
      return AdvertisementHelper.IsUnderage();
    }
    return false;
  }
}
