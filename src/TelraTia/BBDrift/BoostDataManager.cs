using System;
using System.Collections.Generic;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Currencies;

namespace TelraTia.BBDrift
{
    /// <summary>
    /// The player's boost upgrade levels (0 = locked), kept in the save, and the prices of their upgrades from the
    /// boost configuration. Pickups that are not upgradable boosts (coins, crystals, NONE) are always unlocked.
    /// </summary>
    public class BoostDataManager : Singleton<BoostDataManager>
    {
        private const string LEVEL_SAVE_KEY_FORMAT = "BOOST_LEVEL_{0}";

        private readonly Dictionary<CarUtilities.ePickup, int> m_BoostsStatuses = new Dictionary<CarUtilities.ePickup, int>();

        #region Properties

        /// <summary>
        /// The level of each upgradable boost.
        /// </summary>
        public IDictionary<CarUtilities.ePickup, int> BoostsStatuses
        {
            get { return m_BoostsStatuses; }
        }

        private BoostConfig Config
        {
            get { return Singleton<ConfigLoader>.Instance.BoostConfig; }
        }

        #endregion

        #region Public Methods

        public bool IsPickupUnlocked(CarUtilities.ePickup pickup)
        {
            return !m_BoostsStatuses.ContainsKey(pickup) || m_BoostsStatuses[pickup] > 0;
        }

        public int PickupLevel(CarUtilities.ePickup pickup)
        {
            int level;
            return m_BoostsStatuses.TryGetValue(pickup, out level) ? level : 0;
        }

        /// <summary>
        /// The price of the boost's next upgrade; a zero cost when it cannot be upgraded any more.
        /// </summary>
        public BoostConfig.sCostTuple GetPickupUpgradeCost(CarUtilities.ePickup pickup)
        {
            List<BoostConfig.sCostTuple> costs;
            Dictionary<CarUtilities.ePickup, List<BoostConfig.sCostTuple>> upgradeCosts = Config.ActiveConfig.UpgradeCosts;

            if (upgradeCosts != null && upgradeCosts.TryGetValue(pickup, out costs) && PickupLevel(pickup) < costs.Count)
            {
                return costs[PickupLevel(pickup)];
            }

            return new BoostConfig.sCostTuple();
        }

        /// <summary>
        /// Raises the boost one level, paying the upgrade's price when asked to.
        /// </summary>
        public void UpgradePickup(CarUtilities.ePickup pickup, bool spendCurrency)
        {
            if (!m_BoostsStatuses.ContainsKey(pickup))
            {
                return;
            }

            int newLevel = m_BoostsStatuses[pickup] + 1;

            if (spendCurrency)
            {
                BoostConfig.sCostTuple cost = GetPickupUpgradeCost(pickup);
                if (cost.Cost > 0)
                {
                    string location = string.Format(PlayerFundUtility.UPGRADE_BOOST_LOCATION, pickup, newLevel);
                    PlayerFunds.SpendCurrency(GetCurrencyType(cost.CurencyType), location, cost.Cost, 1);
                }
            }

            m_BoostsStatuses[pickup] = newLevel;
            SaveManager.Instance.Save(string.Format(LEVEL_SAVE_KEY_FORMAT, pickup), newLevel);
        }

        /// <summary>
        /// The boost of the list to upgrade as a reward: the lowest-levelled one that can still be upgraded
        /// (the first in the list on a tie); NONE when none can.
        /// </summary>
        public CarUtilities.ePickup PickUpgrade(List<CarUtilities.ePickup> pickups)
        {
            CarUtilities.ePickup picked = CarUtilities.ePickup.NONE;

            for (int i = 0; i < pickups.Count; i++)
            {
                if (CanUpgrade(pickups[i]) && (picked == CarUtilities.ePickup.NONE || PickupLevel(pickups[i]) < PickupLevel(picked)))
                {
                    picked = pickups[i];
                }
            }

            return picked;
        }

        /// <summary>
        /// How many boosts the player can afford to upgrade now.
        /// </summary>
        public int GetNotificationCount()
        {
            int count = 0;

            foreach (CarUtilities.ePickup pickup in m_BoostsStatuses.Keys)
            {
                BoostConfig.sCostTuple cost = GetPickupUpgradeCost(pickup);
                if (cost.Cost > 0 && PlayerFunds.GetAmount(GetCurrencyType(cost.CurencyType)) >= cost.Cost)
                {
                    count++;
                }
            }

            return count;
        }

        #endregion

        #region Initialization

        protected override void Initialize()
        {
            base.Initialize();

            for (int i = 0; i < CarUtilities.UPGRADABLE_PICKUPS.Count; i++)
            {
                CarUtilities.ePickup pickup = CarUtilities.UPGRADABLE_PICKUPS[i];
                string key = string.Format(LEVEL_SAVE_KEY_FORMAT, pickup);

                SaveManager.Instance.AddCloudKey(key, true);
                m_BoostsStatuses[pickup] = SaveManager.Instance.Load(key, 0);
            }
        }

        #endregion

        #region Private Methods

        private bool CanUpgrade(CarUtilities.ePickup pickup)
        {
            return m_BoostsStatuses.ContainsKey(pickup) && GetPickupUpgradeCost(pickup).Cost > 0;
        }

        private static Type GetCurrencyType(eCurrencies currency)
        {
            switch (currency)
            {
                case eCurrencies.HARD_CURRENCY:
                    return typeof(HardCurrency);
                case eCurrencies.FUEL:
                    return typeof(Fuel);
                default:
                    return typeof(SoftCurrency);
            }
        }

        #endregion
    }
}
