/*
 * Enumerates currency kinds, with PRIMARY_CURRENCY aliasing SOFT_CURRENCY's value 0.
 */
namespace TelraTia.BBDrift.Currencies
{
    public enum eCurrencies
    {
        SOFT_CURRENCY,
        HARD_CURRENCY,
        FUEL,
        PRIMARY_CURRENCY = SOFT_CURRENCY,
    }
}
