using System;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.FTUX;
using UnityEngine;

namespace TelraTia.BBDrift
{
    /// <summary>
    /// The onboarding's gift of the crystals that buy the forced second character (GO_TO_FREE_HARD_CURRENCY_POPUP):
    /// its button gives the character's price in crystals, saves that they were given, and closes the popup, so that
    /// the character select goes on to the character's upsell.
    /// </summary>
    public class FreeHardCurrencyPopupView : View
    {
        [SerializeField]
        private UIButton m_CollectButton;

        protected override void OnViewOpened()
        {
            base.OnViewOpened();
            m_CollectButton.ButtonFiredResponse += Collect;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            m_CollectButton.ButtonFiredResponse -= Collect;
        }

        private void Collect()
        {
            Type currencyType;
            int price = Singleton<CharacterPurchasingDataManager>.Instance.GetPurchasingPriceForCharacter(SingletonComponent<FTUXManager>.Instance.ForcedPurchaseCharacter, out currencyType);

            PlayerFunds.GiveCurrency<HardCurrency>(PlayerFundUtility.FREE_HARD_CURRENCY_POPUP_LOCATION, price);
            SaveManager.Instance.FTUXhasReceivedSecondCharCurrency = true;
            FlowManager.Instance.TriggerAction(FlowManagerUtility.CLOSE);
        }
    }
}
