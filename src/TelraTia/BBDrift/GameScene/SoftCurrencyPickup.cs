using UnityEngine;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Currencies;

namespace TelraTia.BBDrift.GameScene
{
    /// <summary>
    /// Soft Currency Class
    /// </summary>
    public class SoftCurrencyPickup : CurrencyPickup<SoftCurrency>
    {
        /// <summary>
        /// Gets the amount to be given in a pickup
        /// </summary>
        /// <value>Amount to give in a pickup</value>
        protected override int GivenAmount
        {
            get
            {
                // Read from the data manager on every access, never cached.
                return Singleton<PickupsDataManager>.Instance.GivenSoftCurrencyAmount();
            }
        }

        /// <summary>
        /// Gets the starting soft currency pickup population
        /// </summary>
        /// <returns>The starting Soft Currency pickup population</returns>
        public override int StartingPoolSize()
        {
            // Fixed at 50 pickups however much the given amount changes.
            return 50;
        }
    }
}
