namespace TelraTia.VirtualCurrencies
{
    /// <summary>
    /// A virtual currency; its type names it (wallet keys, product valuations).
    /// </summary>
    public interface ICurrency
    {
    }
}
