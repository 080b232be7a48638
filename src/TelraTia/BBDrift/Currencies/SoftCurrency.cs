using TelraTia.VirtualCurrencies;

namespace TelraTia.BBDrift.Currencies
{
    /// <summary>
    /// Coins, the soft currency.
    /// </summary>
    public class SoftCurrency : ICurrency
    {
    }
}
