namespace TelraTia.BBDrift.Currencies
{
    /// <summary>
    /// The nav bar's coins counter.
    /// </summary>
    public class SoftCurrencyCounter : CurrencyCounter<SoftCurrency>
    {
        protected override string StoreSection
        {
            get { return "SECTION_SOFT_CURRENCY"; }
        }
    }
}
