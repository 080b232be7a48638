using TelraTia.BBDrift;

namespace TelraTia.BBDrift.Crate
{
    /// <summary>
    /// Crate rewards and crate visuals.
    /// </summary>
    public class CrateConfig
    {
        public enum VisualType
        {
            NORMAL,
            LUCKY,
            SMALL,
            DECEPTICON,
            EVENT
        }

        public enum eCrateType
        {
            BOSS,
            EVENT
        }

        /// <summary>
        /// What a crate gives: currencies, fuel, a boost upgrade, and the run's bonus currencies.
        /// </summary>
        [System.Serializable]
        public struct sRewardInfo
        {
            public int Fuel;
            public int SoftCurrency;
            public int HardCurrency;
            public int SoftCurrencyBonus;
            public int HardCurrencyBonus;
            public CarUtilities.ePickup Pickup;
            public eCrateType CrateType;

            public sRewardInfo(int hardCurrency, int softCurrency, int fuel, CarUtilities.ePickup pickup, eCrateType type, int softCurrencyBonus, int hardCurrencyBonus)
            {
                HardCurrency = hardCurrency;
                SoftCurrency = softCurrency;
                Fuel = fuel;
                Pickup = pickup;
                CrateType = type;
                SoftCurrencyBonus = softCurrencyBonus;
                HardCurrencyBonus = hardCurrencyBonus;
            }
        }
    }
}
