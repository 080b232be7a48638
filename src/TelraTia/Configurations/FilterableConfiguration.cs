namespace TelraTia.Configurations
{
    using System.Collections;
    using System.Collections.Generic;

    using TelraTia.Configurations.Filtering;
    using TelraTia.JsonUtilities;

    /// <summary>
    /// A configuration whose file is filtered before it is read: each filter takes the data under its key and
    /// gives back overrides of the top-level values (<see cref="SetOverrides"/>).
    /// <para>Region overrides: the key "Regions" holds a list of entries
    /// <c>{ "Countries": ["US", "CA"] or ["*"], "Overrides": { key: value, ... } }</c>, applied in list order
    /// for the player's country (<see cref="RegionFilter"/>).</para>
    /// </summary>
    public abstract class FilterableConfiguration : DynamicConfiguration
    {
        #region Keys

        private static class Keys
        {
            public const string REGIONS = "Regions";
        }

        #endregion

        private static readonly Dictionary<string, IFilter> FILTERS = new Dictionary<string, IFilter>
        {
            { Keys.REGIONS, new RegionFilter() },
        };

        /// <summary>
        /// Merges the overrides into the values of the file being loaded.
        /// </summary>
        public void SetOverrides(Hashtable overrides)
        {
            foreach (DictionaryEntry entry in overrides)
            {
                m_Configuration.Values[entry.Key] = entry.Value;
            }
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        /// <summary>
        /// Runs the filters whose key the file holds.
        /// </summary>
        protected virtual void Preprocess(JSONFile configuration)
        {
            if (configuration != null)
            {
                foreach (KeyValuePair<string, IFilter> filter in FILTERS)
                {
                    object data = configuration.GetObjectValue(filter.Key);
                    if (data != null)
                    {
                        filter.Value.Process(this, data);
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the file as the current configuration, filters it, then applies it.
        /// </summary>
        protected override void Reload(JSONFile configuration)
        {
            m_Configuration = configuration;

            Preprocess(configuration);

            base.Reload(configuration);
        }

        #region Member Data

        protected JSONFile m_Configuration;

        #endregion
    }
}
