using System.Globalization;

/// <summary>
/// The client of the game's server. The server cannot be had here (a stand-in): the player's country is the
/// device's region, empty when the device has none (region filters then use "XX", no country).
/// </summary>
public class DataServerClient : Singleton<DataServerClient>
{
    public string ClientCountryCode
    {
        get
        {
            string culture = CultureInfo.CurrentCulture.Name;
            return culture.Contains("-") ? new RegionInfo(culture).TwoLetterISORegionName : string.Empty;
        }
    }
}
