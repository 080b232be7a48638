/*
 * Holds fuel economy settings read under the server key Fuel into one ActiveConfig struct. They
 * cover refill timing and amounts, capacity, cost per run, ad and hard-currency refills,
 * faster-refill and upsell values, and ad trigger thresholds and intervals.
 */
using TelraTia.BBDrift.Common;
using TelraTia.JsonUtilities;

namespace TelraTia.BBDrift.Configs
{
    public class FuelConfiguration : ABTestableConfiguration
    {
        public const string DATA_SERVER_CLIENT_KEY = "Fuel";


        public FuelConfig ActiveConfig;

        /// <summary>
        /// Units are only those the names give: minutes for RefillIntervalInMinutes and hours for
        /// the fields ending in Hours.
        /// </summary>
        public struct FuelConfig
        {
            public int RefillIntervalInMinutes;
            public int RefillThreshold;
            public int InventoryCapacity;
            public int CostPerRun;
            public int RefillAmountByTime;
            public int WatchAdReward;
            public int RefillHardCurrencyCost;
            public int RefillAmountWithHardCurrency;
            public int RefillAmountWithAd;
            public int LowPriorityThresholdTriggerAd;
            public int HighPriorityThresholdTriggerAd;
            public int FasterRefillInPercentage;
            public float FasterRefillDuration;
            public int HardCurrencyFuelPurchaseForUpsell;
            public float UpsellFasterRefillDurationHours;
            public int FasterFuelAdIntervalHours;
            public int EmptyFuelAdIntervalHours;
        }

        public override string Filename
        {
            get
            {
                return DATA_SERVER_CLIENT_KEY;
            }
        }

        protected override bool CanRefresh
        {
            get
            {
                return true;
            }
        }

        protected override void LoadFromJsonFile(JSONFile jsonFile)
        {
            // A null file keeps the previous ActiveConfig.
            if(jsonFile != null)
            {
                this.ActiveConfig = JsonConvert.Deserialize<FuelConfig>(jsonFile.ToJson());
            }
        }
    }
}
