/*
 * Reads mission settings from the file named Missions into a MissionsConfigurationData, using
 * Unity's JsonUtility and replacing it on each load. The settings are mission intervals, unlock
 * probability tiers, reward groups, missions, coin reward lookups and the per-session skip limit.
 */
using System;
using System.Collections.Generic;
using TelraTia.BBDrift.Common;
using UnityEngine;

namespace TelraTia.BBDrift.Configs
{
    public class MissionsConfiguration : TelraTia.BBDrift.Common.GameplayABTestableConfiguration
    {
        private const string DATA_SERVER_CLIENT_KEY = "Missions";

        private const string PROGRESSION_OVERRIDE = "ProgressionOverride";

        private const string MISSIONS = "Missions";
        public MissionsConfigurationData Data { get; private set; }

        /// <summary>
        /// JsonUtility reads only public fields of [Serializable] types, so these classes use
        /// fields rather than properties.
        /// </summary>
        [Serializable]
        public class MissionsConfigurationData
        {
            public List<float> MissionHoursInterval;
            public List<int> UnlockProbabilityTiers;
            public List<RewardGroup> RewardGroups;
            public List<MissionData> Missions;
            public List<CoinRewardLookupList> CoinRewardLookup;
            public int MaxMissionSkipsPerSession;
        }

        /// <summary>
        /// Wraps one inner list because JsonUtility cannot read a list of lists directly;
        /// CoinRewardLookup is therefore a list of these wrappers.
        /// </summary>
        [Serializable]
        public class CoinRewardLookupList
        {
            public List<int> ValuesAtBossIndex;
        }

        [Serializable]
        public class RewardGroup
        {
            public string Key;
            public List<int> Rewards;
            public List<string> RewardCurrencyKeys;
        }

        public override string Filename
        {
            get
            {
                return "Missions";
            }
        }

        protected override void LoadFromJsonFile(TelraTia.JsonUtilities.JSONFile jsonFile)
        {
            Data = JsonUtility.FromJson<MissionsConfigurationData>(jsonFile.ToJson());
        }
    }
}
