/*
 * Describes how each character can be bought: the kind of currency and its soft and hard currency
 * prices. LoadFromJsonFile fills Data from the configuration named by DATA_SERVER_CLIENT_KEY. Each
 * CharacterPurchaseData keeps its values as raw strings and turns them into enums lazily the first
 * time they are read, caching the result for later reads.
 */
using TelraTia.BBDrift.Common;
using TelraTia.Configurations;
using TelraTia.JsonUtilities;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.FTUX;

using System.Collections.Generic;
using System;
using TelraTia.BBDrift.BossProgression;

namespace TelraTia.BBDrift
{
    public class CharacterPurchasingConfig : ABTestableConfiguration
    {
        #region Constants
        private const string DATA_SERVER_CLIENT_KEY = "CharacterPurchasingConfig";
        #endregion

        #region Data to be Loaded
        public CharacterPurchasingListConfigData Data { get; private set; }
        #endregion

        #region Config Data Types
        public enum ePurchaseType
        {
            SOFT_CURRENCY,
            HARD_CURRENCY,
            MONEY
        }

        public class CharacterPurchasingListConfigData
        {
            public List<CharacterPurchaseData> Characters;
        }

        public class CharacterPurchaseData
        {
            /// <summary>
            /// Nullable so the first read of Car can tell "not parsed yet" from a parsed value;
            /// once this is set, later changes to CarString are not seen.
            /// </summary>
            private CarUtilities.eCars? m_Car;
            public CarUtilities.eCars Car {
                get {
                    if (!m_Car.HasValue) {
                        try {
                            m_Car = (CarUtilities.eCars)Enum.Parse(typeof(CarUtilities.eCars), CarString);
                        } catch (Exception) {
                            m_Car = CarUtilities.eCars.BUMBLEBEE;
                            Debudge.LogError(string.Format("ERROR Character Purchasing tried to deserialize {0} but it could not be found in the ENUM.", CarString));
                        }
                    }
                    return m_Car.Value;
                }
            }
            public string CarString;

            public string PurchasableWith;
            private ePurchaseType? m_PurchasableWithTyped;
            public ePurchaseType PurchasableWithTyped {
                get {
                    if (!m_PurchasableWithTyped.HasValue) {
                        // Enum.Parse is case sensitive here, so PurchasableWith must match a
                        // member name exactly, for example "HARD_CURRENCY"; a value that fails to
                        // parse throws and leaves the cache empty, so the next read tries again.
                        m_PurchasableWithTyped = (ePurchaseType)Enum.Parse(typeof(ePurchaseType), PurchasableWith);
                    }
                    return m_PurchasableWithTyped.Value;
                }
            }
            public int PurchasePriceSoftCurrency;
            public int PurchasePriceHardCurrency;
        }
        #endregion

        #region Configurations.DataServerConfiguration
        public override string Filename {
            get {
                return DATA_SERVER_CLIENT_KEY;
            }
        }

        protected override bool CanRefresh {
            get {
                return true;
            }
        }

        protected override void LoadFromJsonFile(JSONFile jsonFile) {
            Data = JsonConvert.Deserialize<CharacterPurchasingListConfigData>(jsonFile.ToJson(false));
        }
        #endregion
    }
}
