/*
 * Picks configuration overrides for the client's detected country. Process reads the data as a
 * list of entries, each a table holding a Countries list and an Overrides table. It merges the
 * overrides of every matching entry into one table and hands that table to the configuration. The
 * country code comes from the data server client, with "XX" as the fallback.
 */
namespace TelraTia.Configurations.Filtering
{
	using System.Collections;
	
	using TelraTia.DataServerClientModule;
	
	using UnityEngine;
	
	public class RegionFilter : IFilter
    {
        #region Keys

        private static class Keys
        {
            public const string OVERRIDES = "Overrides";
            public const string COUNTRIES = "Countries";
        }

        #endregion

        #region IFilter Implementation

        /// <summary>
        /// Data that is not an ArrayList becomes null and yields an empty override table. The table
        /// is built even when configuration is null, but it is only applied when configuration is
        /// not null.
        /// </summary>
        public void Process(FilterableConfiguration configuration, object data)
        {
            ArrayList regions = data as ArrayList;

            string regionCode = GetDetectedRegionCode();

            Hashtable overrides = GetOverridesForRegion(
                regions,
                regionCode);

            if (configuration != null)
            {
                configuration.SetOverrides(overrides);
            }
        }

        #endregion

        /// <summary>
        /// Returns the client's country code, or "XX" when that code is null or empty, so
        /// GetOverridesForRegion always gets a non-empty code.
        /// </summary>
        private static string GetDetectedRegionCode()
        {
            string regionCode = null;

            regionCode = DataServerClient.Instance.ClientCountryCode;
            if (string.IsNullOrEmpty(regionCode))
            {
                regionCode = "XX";
            }

            return regionCode;
        }

        /// <summary>
        /// Matching entries are applied in list order, so a key set by a later entry replaces the
        /// earlier value. Example: entries [{Countries:["US"], Overrides:{A:1}}, {Countries:["*"],
        /// Overrides:{A:2,B:3}}] with code "US" give {A:2, B:3}; with code "XX" nothing matches and
        /// the result is empty.
        /// </summary>
        private static Hashtable GetOverridesForRegion(
            ArrayList entries,
            string countryCode)
        {
            Hashtable overridesForCountryCode = new Hashtable();

            if (entries != null && !string.IsNullOrEmpty(countryCode))
            {
                foreach (object entryObj in entries)
                {
                    // Items that are not tables are skipped, and so are tables without a Countries
                    // list.
                    Hashtable entry = entryObj as Hashtable;
                    if (entry != null) // To be safe
                    {
                        ArrayList matchingCountries = entry.GetValue<ArrayList>(
                            Keys.COUNTRIES,
                            null);

                        if (matchingCountries != null)
                        {
                            // Set if entry has currently detected country code
                            bool isRegionMatching = matchingCountries.Contains(countryCode);

                            // Set if entry is a wildcard
                            isRegionMatching |= matchingCountries.Contains("*");

                            // Unset if detected country code is None
                            isRegionMatching &= countryCode != "XX";

                            if (isRegionMatching)
                            {
                                Hashtable overrides = entry.GetValue<Hashtable>(
                                    Keys.OVERRIDES,
                                    null);

                                if (overrides != null)
                                {
                                    foreach (DictionaryEntry overrideEntry in overrides)
                                    {
                                        string overrideKey = overrideEntry.Key as string;
                                        object overrideVal = overrideEntry.Value;

                                        // Override keys that are not strings or are empty are
                                        // dropped, while values are stored as they are, including
                                        // null.
                                        if (!string.IsNullOrEmpty(overrideKey))
                                        {
                                            overridesForCountryCode[overrideKey] = overrideVal;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return overridesForCountryCode;
        }
    }
}
