/*
 * Holds string constants used as location labels for player fund changes; most are fixed labels,
 * while the rest carry {0}/{1} placeholders for composite formatting or end in an underscore for a
 * suffix.
 */
namespace TelraTia.BBDrift.Currencies
{
    public static class PlayerFundUtility
    {        
        public const string DEBUG_LOCATION = "DEBUG";
        public const string STORE_DEBUG = "StoreDebug";
        public const string GAME_OVER_REWARD_LOCATION = "GameOver";
        public const string TIME_RECHARGE_LOCATION = "TimeRecharge";
        public const string CRATE_LOCATION = "CrateReward";
        public const string FUEL_SINGLE_PURCHASE_POPUP_LOCATION = "SingleFuelPurchasePopupView";
        public const string FREE_HARD_CURRENCY_POPUP_LOCATION = "FreeHardCurrencyPopup";
        public const string STORE_LOCATION = "Store";
        /// <summary>
        /// One placeholder, so an argument of Gems formats to Store_Gems.
        /// </summary>
        public const string STORE_CURRENCY_PURCHASED_FORMAT = "Store_{0}";
        /// <summary>
        /// With Engine and 3 as arguments this formats to Upgraded_Engine_3.
        /// </summary>
        public const string UPGRADE_LOCATION_FORMAT = "Upgraded_{0}_{1}";    //first string is type of part {Engine} and Second string is its ID {0}
        /// <summary>
        /// No placeholder, only a trailing underscore, so callers append the suffix themselves.
        /// </summary>
        public const string EVOLVE_LOCATION = "Evolve_";
        public const string UNLOCK_CAR_LOCATION = "Purchased_";
        /// <summary>
        /// Same two-placeholder shape as UPGRADE_LOCATION_FORMAT, with a BoostUpgraded prefix.
        /// </summary>
        public const string UPGRADE_BOOST_LOCATION = "BoostUpgraded_{0}_{1}";
        public const string CHARACTER_SELECT_LOCATION = "CharacterSelect";
        public const string CURRENCY_CONVERSION_LOCATION = "CurrencyConversionView";

    }
}
