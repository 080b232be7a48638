using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TelraTia.BBDrift.Common;
using TelraTia.JsonUtilities;

namespace TelraTia.BBDrift.Configs
{
    /// <summary>
    /// The order of the store's sections, top to bottom, and how each one sorts its packs by price.
    /// </summary>
    public class StoreOrderingConfiguration : ABTestableConfiguration
    {
        #region Constants
        private const string DATA_SERVER_CLIENT_KEY = "StoreOrdering";
        #endregion

        #region Sub-Types
        public enum eStoreOrderingSortMode
        {
            NONE,
            PRICE_ASCENDING,
            PRICE_DESCENDING
        }

        public class StoreOrderingSection
        {
            public string SectionName;
            [JsonConverter(typeof(StringEnumConverter))]
            public eStoreOrderingSortMode SortMode;
        }

        public class StoreOrderingConfigData
        {
            public List<StoreOrderingSection> Sections;
        }
        #endregion

        #region Data to be loaded
        public StoreOrderingConfigData Data { get; private set; }
        #endregion

        public override string Filename
        {
            get { return DATA_SERVER_CLIENT_KEY; }
        }

        protected override bool CanRefresh
        {
            get { return true; }
        }

        protected override void LoadFromJsonFile(JSONFile jsonFile)
        {
            if (jsonFile != null)
            {
                Data = Newtonsoft.Json.JsonConvert.DeserializeObject<StoreOrderingConfigData>(jsonFile.ToJson(false));
            }
        }
    }
}
