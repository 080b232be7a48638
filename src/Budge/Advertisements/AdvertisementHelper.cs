using System;
using Budge.Advertisements.Services;

namespace Budge.Advertisements
{
    /// <summary>
    /// The game's door to the ad networks: preloads and shows interstitial and rewarded ads and raises their results.
    /// No ad network can be had here: no ad is ever cached or preloaded, and showing one fails at once, unless a
    /// test's own call to <see cref="WatchNextAdInTest"/> has readied one ad, which is then shown and watched.
    /// </summary>
    public static class AdvertisementHelper
    {
        #region Fields

        private static bool s_TestAdReady;

        #endregion

        #region Events

        public static event Action OnAdSuccess;

        public static event Action OnAdFailure;

        public static event Action<AdRewardInfo.eRewardResult, AdRewardInfo> OnAdRewardResult;

        #endregion

        #region Properties

        // No ad network: nothing is cached but a test's ad.
        public static bool HasSuccessfullyCachedAnAd
        {
            get { return s_TestAdReady; }
        }

        // No ad network: no rewarded ad is ready but a test's ad.
        public static bool IsRewardPreloaded
        {
            get { return s_TestAdReady; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// For tests only (the game and the start never call it): readies one ad, which the next show plays to the
        /// end, as if the player watched it.
        /// </summary>
        public static void WatchNextAdInTest()
        {
            s_TestAdReady = true;
        }

        // No age gate service: the player is not known to be underage.
        public static bool IsUnderage()
        {
            return false;
        }

        // No ad network: there is nothing to preload.
        public static void PreLoadInterstitial(string location)
        {
        }

        /// <summary>
        /// No ad network: the ad is not shown, which its listeners hear as a failure and an unearned reward (a test's
        /// readied ad is watched: a success and an earned reward).
        /// </summary>
        public static void ShowInterstitial(string location, float delay = 0f)
        {
            bool watched = s_TestAdReady;
            s_TestAdReady = false;

            if (watched)
            {
                if (OnAdSuccess != null)
                {
                    OnAdSuccess();
                }
            }
            else if (OnAdFailure != null)
            {
                OnAdFailure();
            }

            if (OnAdRewardResult != null)
            {
                OnAdRewardResult(watched ? AdRewardInfo.eRewardResult.REWARD_SUCCESS : AdRewardInfo.eRewardResult.REWARD_FAILED, watched ? new AdRewardInfo() : null);
            }
        }

        #endregion
    }
}
