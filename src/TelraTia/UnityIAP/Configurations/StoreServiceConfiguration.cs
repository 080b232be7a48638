namespace TelraTia.UnityIAP.Configurations
{
    /// <summary>
    /// The settings of one platform's store service, beyond the products of the <see cref="IAPConfiguration"/>.
    /// The Google Play service needs none.
    /// </summary>
    public class StoreServiceConfiguration
    {
    }
}
