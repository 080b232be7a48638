/*
 * Popup shown when fuel runs out, offering either a rewarded ad or a refill paid with hard
 * currency. OnViewLoaded picks one of the two modes and writes the fuel reward into
 * m_RewardManualCurrencyUpdater, which SpendHardCurrency and OnAdRewardResult later read when
 * granting fuel. Button handlers are attached in OnViewOpened and detached in OnDestroy. A
 * successful purchase or ad sets m_WasSuccess and triggers CLOSE, and StartClosingSequence then
 * delays the close by one second.
 */
using TelraTia.BBDrift.Common;
using TelraTia;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.FTUX;
using TelraTia.BBDrift.PlayerInsights;
using TelraTia.BBDrift.TextUtilities;
using Budge.Advertisements;
using Budge.Advertisements.Services;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift
{
    public class OutOfFuelUpsellPopupView : BaseUpsellPopupView
    {
        private const float SUCCESS_CLOSE_DELAY = 1.0f;

        [SerializeField] private UIButton m_BuyWithHardCurrencyButton;
        [SerializeField] private UIButton m_AdButton;
        [SerializeField] private TMPro.TextMeshPro m_CostText;
        [SerializeField] private TextOutline m_TextOutline;
        [SerializeField] private AlriLix m_EnergonPileSprite;
        [SerializeField] private ManualCurrencyUpdater m_RewardManualCurrencyUpdater;
        [SerializeField] private LocalizedText m_Title1Text;
        [SerializeField] private LocalizedText m_Title2Text;
        [SerializeField] private GameObject m_Title2LayoutElement;


        // Private
        private bool            m_WasSuccess;
        /// <summary>
        /// Created fresh on each ad button press and released on the first ad result or when the
        /// popup is destroyed.
        /// </summary>
        private AdvertisementCallbacks m_AdvertisementCallbacks;

        protected override void Awake()
        {
            base.Awake();

            // The cost label is set once in Awake, so it shows the refill cost of the active fuel
            // config at that moment.
            int hardCurrencyCost = FuelDataManager.Instance.FuelConfig.ActiveConfig.RefillHardCurrencyCost;
            m_CostText.text = hardCurrencyCost.ToString();
        }

        public override void OnViewLoaded(Dictionary<string, object> parameters)
        {
            base.OnViewLoaded(parameters);

            SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI.Hide(false, null);
            SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI.ShowCurrencyCounters(null, true);
            AdvertisementHelper.PreLoadInterstitial("OUT_OF_FUEL");

            // track player profile behavior
            PlayerProfile.Instance.CurrentPlayerProfile.OnAdPrompted("OUT_OF_FUEL");
            m_TextOutline.RenderOnUpdate = true;

            // The ad mode needs three things: ads allowed at all, the FTUX manager allowing ads,
            // and the cooldown since the last empty-fuel ad having run out.
            bool showAd = (AdvertisementUtilities.CanShowAds() && (SingletonComponent<FTUXManager>.Instance.CanShowAds && Singleton<UpsellController>.Instance.TimeLeftUntilNextEmptyFuelAd <= TimeSpan.Zero));

            // Only one of the two buttons is made active, so only the matching handler can be
            // pressed.
            if (showAd)
            {
                m_AdButton.gameObject.SetActive(true);
                m_BuyWithHardCurrencyButton.gameObject.SetActive(false);
                m_EnergonPileSprite.gameObject.SetActive(false);

                m_RewardManualCurrencyUpdater.SetAmount<Fuel>(FuelDataManager.Instance.FuelConfig.ActiveConfig.RefillAmountWithAd);
                m_Title1Text.SetKey("AD_FUEL_EMPTY");
                m_Title2Text.SetKey("AD_FUEL_WATCHAD_GET");            

                global::Telemetry.UpsellSeen("OutOfFuelAd");
            }
            else
            {
                m_BuyWithHardCurrencyButton.gameObject.SetActive(true);
                m_AdButton.gameObject.SetActive(false);
                m_EnergonPileSprite.gameObject.SetActive(true);

                m_RewardManualCurrencyUpdater.SetAmount<Fuel>(FuelDataManager.Instance.FuelConfig.ActiveConfig.RefillAmountWithHardCurrency);
                // In hard-currency mode the second title line is hidden and only the first title
                // is set.
                m_Title2LayoutElement.SetActive(false);

                m_Title1Text.SetKey("UPSELL_FUEL_REFUELFULL");
                global::Telemetry.UpsellSeen("OutOfFuelPurchase");

            }

            Singleton<UserPropertyTracking>.Instance.UpsellSeen();
        }

        protected override void OnViewOpened()
        {
            base.OnViewOpened();

            m_BuyWithHardCurrencyButton.ButtonFiredResponse += SpendHardCurrency;
            m_AdButton.ButtonFiredResponse += WatchAdPressed;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            m_BuyWithHardCurrencyButton.ButtonFiredResponse -= SpendHardCurrency;
            m_AdButton.ButtonFiredResponse -= WatchAdPressed;

            if (m_AdvertisementCallbacks != null)
            {
                m_AdvertisementCallbacks.CleanCallbacks();
                m_AdvertisementCallbacks = null;
            }
        }

        /// <summary>
        /// Wait some time after successfull purchase before closing. This gives the player
        /// time to see that their purchase was consumed etc.
        /// </summary>
        protected override void StartClosingSequence()
        {
            // Both buttons are disabled before any delay, so nothing can be bought or watched
            // again while the popup closes.
            m_AdButton.SetEnabled(false);
            m_BuyWithHardCurrencyButton.SetEnabled(false);

            if (m_WasSuccess)
            {
                DelayCall.BySeconds(SUCCESS_CLOSE_DELAY, () => base.StartClosingSequence());
            }
            else
            {
                base.StartClosingSequence();
            }
        }

        private void SpendHardCurrency()
        {
            // If the player can't afford the refill, nothing is spent and the gem packs upsell is
            // opened with the refill cost.
            if (PlayerFunds.GetAmount<HardCurrency>() >= FuelDataManager.Instance.FuelConfig.ActiveConfig.RefillHardCurrencyCost)
            {
                Singleton<UpsellController>.Instance.PurchasedFuelWithHardCurrencyCount++;
                PlayerFunds.SpendCurrency<HardCurrency>("SingleFuelPurchasePopupView", FuelDataManager.Instance.FuelConfig.ActiveConfig.RefillHardCurrencyCost);
                // The fuel given is the amount set in OnViewLoaded, read back from the reward
                // updater rather than from the config.
                PlayerFunds.GiveCurrency<Fuel>("SingleFuelPurchasePopupView", m_RewardManualCurrencyUpdater.GetAmount<Fuel>());
                m_WasSuccess = true;
                FlowManager.Instance.TriggerAction("CLOSE", m_Parameters);
            }
            else
            {
                Singleton<UpsellController>.Instance.ShowGemPacksUpsell(FuelDataManager.Instance.FuelConfig.ActiveConfig.RefillHardCurrencyCost);
            }
        }

        private void WatchAdPressed()
        {
            PlayerProfile.Instance.CurrentPlayerProfile.OnAdWatched();
            PlayerProfile.Instance.SaveProfile();

            m_AdvertisementCallbacks = new AdvertisementCallbacks();
            m_AdvertisementCallbacks.OnAdRewardResult += OnAdRewardResult;

            // Arms the one-time failure message that OnAdRewardResult shows and then clears.
            CharacterSelectView.ShouldShowErrorOnAdFail = true;
            if (AdvertisementHelper.IsRewardPreloaded)
            {
                AudioManager.Instance.OnAdStarted();
                AdvertisementHelper.ShowInterstitial("OUT_OF_FUEL", 1.0f);
            }
            else
            {
                // With no reward preloaded, the failure path runs at once: the error message is
                // shown and the ad is preloaded again.
                OnAdRewardResult(AdRewardInfo.eRewardResult.REWARD_FAILED, null);
            }
        }

        private void OnAdRewardResult(AdRewardInfo.eRewardResult result, AdRewardInfo rewardInfo)
        {
            // Only want the first result. We will try to reload the ad after presenting failur
            if (m_AdvertisementCallbacks != null)
            {
                // Detaching and clearing the callbacks first means later results from the same ad
                // are no longer delivered to this handler.
                m_AdvertisementCallbacks.OnAdRewardResult -= OnAdRewardResult;
                m_AdvertisementCallbacks.CleanCallbacks();
                m_AdvertisementCallbacks = null;
            }

            if (result == (AdRewardInfo.eRewardResult.REWARD_SUCCESS))
            {
                // The RewardStatus entry marks the reward as granted, so a second success with the
                // same parameters gives no extra fuel.
                if (!m_Parameters.ContainsKey("RewardStatus"))
                {
                    Singleton<UpsellController>.Instance.LastFuelAdWatched = DateTime.Now;

                    PlayerFunds.GiveCurrency<Fuel>("SingleFuelPurchasePopupView", m_RewardManualCurrencyUpdater.GetAmount<Fuel>());

                    MissionsUtilities.WatchedRewardedAd();
                    m_Parameters.Add("RewardStatus", AdRewardInfo.eRewardResult.REWARD_SUCCESS);
                    m_WasSuccess = true;
                    FlowManager.Instance.TriggerAction("CLOSE", m_Parameters);
                }
            }
            else if (result == AdRewardInfo.eRewardResult.REWARD_FAILED)
            {
                // The message shows at most once per press because this static flag, shared with
                // CharacterSelectView, is cleared here.
                if (CharacterSelectView.ShouldShowErrorOnAdFail)
                {
                    CharacterSelectView.ShouldShowErrorOnAdFail = false;
                    FlowManagerUtility.ShowMessageBox(LocalizationManager.Instance.GetLocalizedString("AD_FAIL_MSG"));
                }

                // After a failure the interstitial is preloaded again so the next press can find
                // it ready. Results other than success or failure take no action.
                AdvertisementHelper.PreLoadInterstitial("OUT_OF_FUEL");
            }
        }
    }
}
