/*
 * Holds a list of character packs, read from the configuration named by DATA_SERVER_CLIENT_KEY.
 * The base class's load path ends in LoadFromJsonFile, which turns the JSON text into a
 * CharacterPackConfigData through Newtonsoft and exposes it as Data for other code to read.
 */
using UnityEngine;
using System.Collections.Generic;

using TelraTia.BBDrift.Common;
using TelraTia.Configurations;
using TelraTia.JsonUtilities;
using TelraTia.SeededRandom;

using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace TelraTia.BBDrift
{
    public class CharacterPacksConfiguration : ABTestableConfiguration
    {
        #region Constants
        private const string DATA_SERVER_CLIENT_KEY = "CharacterPacks";
        #endregion

        #region Sub-Types
        [System.Serializable]
        public class CharacterPackData
        {
            /// <summary>
            /// StringEnumConverter makes Newtonsoft read and write Character as its enum member
            /// name, such as "BUMBLEBEE", rather than as a number.
            /// </summary>
            [JsonConverter(typeof(StringEnumConverter))]
            public CarUtilities.eCars Character;
            public string Key;
            public string PassKey;
            public string FailKey;
            public float DaysAvailable;
        }
        [System.Serializable]
        public class CharacterPackConfigData
        {
            public List<CharacterPackData> Packs;
            public string StartingPackKey;
        }
        #endregion

        #region Data to be loaded
        public CharacterPackConfigData Data { get; private set; }
        #endregion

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
            // Each load swaps in a new object, and fields missing from the JSON keep their
            // defaults: null for strings and lists, 0 for DaysAvailable.
            Data = Newtonsoft.Json.JsonConvert.DeserializeObject<CharacterPackConfigData>(jsonFile.ToJson(false));
        }
    }
}
