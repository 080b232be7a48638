namespace TelraTia.VirtualCurrencies
{
    /// <summary>
    /// The funds held in one currency.
    /// </summary>
    public interface IFunds
    {
        int GetAmount();
    }
}
