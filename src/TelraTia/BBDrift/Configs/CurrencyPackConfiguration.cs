/*
 * Reads the list of currency packs from the server key CurrencyPacks into ActiveConfig,
 * deserializing the whole file with Newtonsoft.Json; each pack is a key with a hard-currency cost
 * and a soft-currency amount.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using TelraTia.BBDrift.Common;

 namespace TelraTia.BBDrift.Configs
{
     public class CurrencyPackConfiguration : ABTestableConfiguration
    {
        public const string DATA_SERVER_CLIENT_KEY = "CurrencyPacks";

        public CurrencyPacksConfigData ActiveConfig;

        [Serializable]
        public class CurrencyPacksConfigData
        {
            public List<CurrencyPackData> Packs;
        }

        [Serializable]
        public class CurrencyPackData
        {
            public String Key;
            public int HardCurrencyCost;
            public int SoftCurrencyAmount;
        }

        public override string Filename {
            get {
                return DATA_SERVER_CLIENT_KEY;
            }
        }

        override protected bool CanRefresh
        {
            get
            {
                return true;
            }
        }

        protected override void LoadFromJsonFile(TelraTia.JsonUtilities.JSONFile jsonFile)
        {
            // Without a file ActiveConfig keeps its previous value, so it stays null until the
            // first load that has a file.
            if (jsonFile != null)
            {
                this.ActiveConfig = JsonConvert.DeserializeObject<CurrencyPacksConfigData>(jsonFile.ToJson());
            }
        }
    }
}
