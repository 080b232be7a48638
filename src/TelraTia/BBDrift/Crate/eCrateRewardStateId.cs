namespace TelraTia.BBDrift.Crate
{
    /// <summary>
    /// The ids of the steps of the crate-opening sequence, in their order.
    /// </summary>
    public static class eCrateRewardStateId
    {
        public const string INTRO_STATE = "INTRO_STATE";
        public const string REVEAL_STATE = "REVEAL_STATE";
        public const string IDLE_STATE = "IDLE_STATE";
        public const string OPENING_STATE = "OPENING_STATE";
        public const string RUN_BONUS_STATE = "RUN_BONUS_STATE";
        public const string ADD_CURRENCY_STATE = "ADD_CURRENCY_STATE";
        public const string BOOST_UPGRADE_STATE = "BOOST_UPGRADE_STATE";
        public const string END_STATE = "END_STATE";
    }
}
