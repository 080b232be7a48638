using TelraTia.VirtualCurrencies;

namespace TelraTia.BBDrift.Currencies
{
    /// <summary>
    /// Fuel, refilled over time (FuelRewardObserver).
    /// </summary>
    public class Fuel : ICurrency
    {
    }
}
