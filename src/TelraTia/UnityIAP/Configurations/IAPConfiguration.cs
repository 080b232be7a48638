using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using TelraTia.Configurations;
using TelraTia.JsonUtilities;
using TelraTia.UnityIAP.Products;

namespace TelraTia.UnityIAP.Configurations
{
    /// <summary>
    /// The in-app products the store sells, read from Configs/IAP: each one's id, kind and price.
    /// </summary>
    public class IAPConfiguration : DynamicConfiguration
    {
        #region Constants
        private const string CONFIG_KEY = "IAP";
        #endregion

        #region Sub-Types
        public class ProductData
        {
            public string ID;
            [JsonConverter(typeof(StringEnumConverter))]
            public StoreProduct.eType Type;
            public decimal Price;
        }

        private class IAPConfigData
        {
            public List<ProductData> Products;
        }
        #endregion

        #region Properties
        public List<ProductData> Products { get; private set; }

        protected override string Key
        {
            get { return CONFIG_KEY; }
        }
        #endregion

        protected override void LoadFromJsonFile(JSONFile jsonFile)
        {
            Products = new List<ProductData>();
            if (jsonFile != null)
            {
                Products = Newtonsoft.Json.JsonConvert.DeserializeObject<IAPConfigData>(jsonFile.ToJson(false)).Products;
            }
        }
    }
}
