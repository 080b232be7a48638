namespace TelraTia.BBDrift.Currencies
{
    /// <summary>
    /// The nav bar's fuel counter.
    /// </summary>
    public class FuelCounter : CurrencyCounter<Fuel>
    {
        protected override string StoreSection
        {
            get { return "SECTION_FUEL"; }
        }
    }
}
