namespace TelraTia.BBDrift.Currencies
{
    /// <summary>
    /// The nav bar's crystals counter.
    /// </summary>
    public class HardCurrencyCounter : CurrencyCounter<HardCurrency>
    {
        protected override string StoreSection
        {
            get { return "SECTION_HARD_CURRENCY"; }
        }
    }
}
