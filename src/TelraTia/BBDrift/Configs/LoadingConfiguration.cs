/*
 * Reads loading-screen settings under the key Loading, deserializing the whole file with
 * Newtonsoft.Json into CurrentLoadingData: a minimum loading time, a text visibility time and a
 * hint whitelist.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TelraTia.JsonUtilities;
using TelraTia.Configurations;
using Newtonsoft.Json;

namespace TelraTia.BBDrift.Configs
{
    public class LoadingConfiguration : SwrveDynamicConfiguration
    {
        public const string DATA_SERVER_CLIENT_KEY = "Loading";

        protected override string Key { get { return DATA_SERVER_CLIENT_KEY; } }

        [Serializable]
        public class LoadingData
        {
            public float MinLoadingTime { get; set; }
            public float TextVisibilityTime { get; set; }
            public List<String> HintsWhitelist { get; set; }
        }

        public LoadingData CurrentLoadingData { get; private set; }

        /// <summary>
        /// There is no null check here; each load replaces CurrentLoadingData with a new object.
        /// </summary>
        protected override void LoadFromJsonFile(JSONFile configuration)
        {
            CurrentLoadingData = Newtonsoft.Json.JsonConvert.DeserializeObject<LoadingData>(configuration.ToJson());
        }

    }
}
