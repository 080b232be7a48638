/*
 * Holds integer values per product and currency, loaded through the base dynamic configuration
 * class under the key "ProductValuation". LoadFromJsonFile rebuilds a dictionary from the file's
 * key/value pairs. The GetValue overloads build a lookup key from a product ID and a currency type
 * name and read it back, returning 0 when nothing matches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TelraTia.JsonUtilities;
using UnityEngine;

namespace TelraTia.VirtualCurrencies.Configurations
{
    [Serializable]
    [CreateAssetMenu(fileName = "ProductValuationConfiguration", menuName = "ScriptableObjects/VirtualCurrencies/Product Valuation Configuration")]
    public class ProductValuationConfiguration : TelraTia.Configurations.SwrveDynamicConfiguration
    {
        private const string CONFIG_FILENAME = "ProductValuation";
        private const string DEFAULT_ENTRY_KEY_FORMAT = "{0}_{1}_Value";
        private const string DEBUG_TAG = "VirtualCurrencies";
        private const string FILE_NAME = "ProductValuationConfiguration";
        private const string MENU_PATH = "ScriptableObjects/VirtualCurrencies/Product Valuation Configuration";

        /// <summary>
        /// Keyed by the full formatted entry key, such as "Pack1_Gold_Value", and filled only by
        /// LoadFromJsonFile.
        /// </summary>
        private readonly IDictionary<string, int> m_ProductCurrrencyValues = new Dictionary<string, int>();

        protected override string Key { get { return CONFIG_FILENAME; } }

        protected override void LoadFromJsonFile(JSONFile jsonFile)
        {
            if (jsonFile != null)
            {
                var values = jsonFile.Values;
                if (values != null)
                {
                    // Old values are cleared only once a values table is present, so a null file
                    // or null table keeps whatever was loaded before.
                    m_ProductCurrrencyValues.Clear();
                    foreach (DictionaryEntry currency in values)
                    {
                        var key = currency.Key;
                        var value = currency.Value;
                        if (key != null && value != null)
                        {
                            var productValuationKey = Convert.ToString(key);
                            var productValuation = Convert.ToString(value);
                            // Empty keys or values and the ":hash" entry are skipped; a repeated
                            // key overwrites the earlier value.
                            if (!string.IsNullOrEmpty(productValuationKey) && !string.IsNullOrEmpty(productValuation) && productValuationKey != ":hash")
                            {
                                var parsedValue = 0;
                                if (int.TryParse(productValuation, out parsedValue))
                                {
                                    m_ProductCurrrencyValues[productValuationKey] = parsedValue;
                                }
                                else
                                {
                                    // An unparseable value is logged and left out, so later
                                    // lookups for that key return 0.
                                    Debudge.LogExceptionFormat(DEBUG_TAG, "Failed to parse currency (Key: \"{0}\", Value: \"{1}\")", productValuationKey, productValuation);
                                }
                            }
                        }
                    }
                }
            }
        }

        public int GetValue<T>(string productID, string keyFormat = DEFAULT_ENTRY_KEY_FORMAT) where T : ICurrency
        {
            int currency = 0;
            // With the default format, productID "Pack1" and a currency type named Gold give
            // "Pack1_Gold_Value"; a custom keyFormat gets the product ID as {0} and the type name
            // as {1}.
            string key = string.Format(keyFormat, productID, typeof(T).Name);
            // A missing key yields 0, which cannot be told apart from a configured value of 0.
            if (!string.IsNullOrEmpty(key) && m_ProductCurrrencyValues != null && m_ProductCurrrencyValues.ContainsKey(key))
            {
                currency = m_ProductCurrrencyValues[key];
            }

            return currency;
        }

        /// <summary>
        /// Same lookup as the generic overload, for callers that only have the currency type at
        /// runtime.
        /// </summary>
        public int GetValue(Type currencyType, string productID, string keyFormat = DEFAULT_ENTRY_KEY_FORMAT)
        {
            int currency = 0;
            string key = string.Format(keyFormat, productID, currencyType.Name);
            if (!string.IsNullOrEmpty(key) && m_ProductCurrrencyValues != null && m_ProductCurrrencyValues.ContainsKey(key))
            {
                currency = m_ProductCurrrencyValues[key];
            }

            return currency;
        }
    }
}
