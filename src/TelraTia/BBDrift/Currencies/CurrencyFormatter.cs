namespace TelraTia.BBDrift.Currencies
{
    /// <summary>
    /// Currency amounts as the UI shows them.
    /// </summary>
    public static class CurrencyFormatter
    {
        private const string AMOUNT_FORMAT = "N0";
        private const string STORE_AMOUNT_FORMAT = "x{0}";

        /// <summary>
        /// The amount with the thousands grouped in the player's culture: 12,500.
        /// </summary>
        public static string FormatAmount(this int amount)
        {
            return amount.ToString(AMOUNT_FORMAT);
        }

        /// <summary>
        /// The amount a store pack holds: x12,500.
        /// </summary>
        public static string FormatAmountForStore(int amount)
        {
            return string.Format(STORE_AMOUNT_FORMAT, FormatAmount(amount));
        }
    }
}
