using TelraTia.VirtualCurrencies;

namespace TelraTia.BBDrift.Currencies
{
    /// <summary>
    /// Crystals, the hard currency.
    /// </summary>
    public class HardCurrency : ICurrency
    {
        /// <summary>
        /// What crystals buy for a character.
        /// </summary>
        public enum eHardCurrencyPurchaseType
        {
            EVOLVE,
            UNLOCK
        }
    }
}
