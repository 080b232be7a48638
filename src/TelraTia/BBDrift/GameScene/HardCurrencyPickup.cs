/*
 * A currency pickup that gives hard currency, reading the amount from the pickups config each time
 * it is asked.
 */
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.GameScene;

namespace TelraTia.BBDrift.GameScene
{
    public class HardCurrencyPickup : CurrencyPickup<HardCurrency>
    {
        protected override int GivenAmount => Singleton<PickupsDataManager>.Instance.PickupsConfigData.HardCurrencyPickupAmount;
    }
}
