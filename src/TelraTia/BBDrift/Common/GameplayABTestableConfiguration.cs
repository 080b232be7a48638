namespace TelraTia.BBDrift.Common
{
    /// <summary>
    /// An A/B-testable gameplay tuning configuration: it follows remote updates.
    /// </summary>
    public abstract class GameplayABTestableConfiguration : ABTestableConfiguration
    {
        protected override bool CanRefresh
        {
            get { return true; }
        }
    }
}
