/*
 * Store button for a timed faster fuel refill boost. Buying it records the purchase time with
 * UpsellController and starts the boost on the fuel observer. While UpsellController reports time
 * left, the buy button is hidden and an active layout with a countdown is shown. A timer ticked in
 * Update is restarted by each RefreshText and calls ForceRefreshVisuals when done, so the
 * countdown and buyable state are re-evaluated every cycle.
 */
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.WorldWideEvents;
using TelraTia.UnityIAP.Products;
using TMPro;
using UnityEngine;
namespace TelraTia.BBDrift
{
    public class StoreFasterFuelPack : BaseStorePackButton
    {
        [SerializeField] private ScrollItemController m_ScrollItemController;
        [SerializeField] private ScrollData m_ScrollData;

        [SerializeField] private TextMesh m_DescriptionText;
        [SerializeField] private Transform m_ActiveLayout;
        [SerializeField] private TextMeshPro m_TimerText;

        /// <summary>
        /// Its done callback is wired in Awake, and RefreshText restarts it, which keeps the
        /// refresh cycle going.
        /// </summary>
        private BBDriftTimer m_Timer = new BBDriftTimer(1f);
        protected override void Awake()
        {
            base.Awake();
            m_Timer.m_OnDone = ForceRefreshVisuals;
            RefreshText();

        }
        private void Update()
        {
            m_Timer.Update();
        }
        protected override void OnPurchase(StoreProduct product)
        {
            base.OnPurchase(product);
            Singleton<UpsellController>.Instance.FasterFuelPurchaseDate = System.DateTime.Now;
            Singleton<FuelDataManager>.Instance.FuelObserver.StartFasterRefuel(FuelRewardObserver.eTimerType.PURCHASE_TIMER_BOOST);
            ForceRefreshVisuals();
        }

        protected override void ToggleButtonVisibility(bool isEnabled)
        {
            // Buying is allowed only when the caller allows it and no boost time remains; a zero
            // or negative remainder counts as expired.
            isEnabled &= (Singleton<UpsellController>.Instance.TimeLeftForPurchasedFasterFuel <= System.TimeSpan.Zero);

            m_ActiveLayout.gameObject.SetActive(!isEnabled);
            m_Button.gameObject.SetActive(isEnabled);

            if (!isEnabled)
            {
                m_PriceTagText.SetTextColor(Color.gray); // prevent price text from showing up white
            }
            else
            {
                m_PriceTagText.SetTextColor(Color.white);
            }

            if (m_Button != null) m_Button.SetEnabled(isEnabled);
            if (m_Checkmark != null) m_Checkmark.SetActive(!isEnabled);
        }

        protected override void ToggleSaleTagVisibility(bool isOnSale)
        {
            base.ToggleSaleTagVisibility(isOnSale);
            // A sale can only hide the active layout, never show it; the layout stays visible only
            // if it was already active and there is no sale.
            m_ActiveLayout.gameObject.SetActive((m_ActiveLayout.gameObject.activeSelf && !isOnSale));
        }

        protected void RefreshText()
        {
            m_TimerText.text = EventManager.FormatTime((float)Singleton<UpsellController>.Instance.TimeLeftForPurchasedFasterFuel.TotalSeconds);
            // The configured refill percentage is formatted with a percent sign, for example 25
            // becomes "25%", and inserted into the localized description.
            m_DescriptionText.text = string.Format(LocalizationManager.Instance.GetLocalizedString("FASTER_FUEL_WEEK_TEXT"), string.Format("{0}%", Singleton<FuelDataManager>.Instance.FuelConfig.ActiveConfig.FasterRefillInPercentage));
            m_Timer.Start();
        }
        protected void ForceRefreshVisuals()
        {
            // Passes true so only the remaining boost time decides whether buying is enabled.
            ToggleButtonVisibility(true);
            RefreshText();
        }
    }
}
