using System.Collections.Generic;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Currencies;
using TelraTia.JsonUtilities;

namespace TelraTia.BBDrift
{
    /// <summary>
    /// The boosts' tuning: each effect's value per upgrade level (index = level, 0 = locked), the homing missiles'
    /// target weights and the price of each upgrade.
    /// </summary>
    public class BoostConfig : GameplayABTestableConfiguration
    {
        public const string FILENAME = "BoostConfig";

        public sBoostConfig ActiveConfig;

        public struct sBoostConfig
        {
            public List<float> ScoreMultiplier;
            public List<float> ScoreDuration;
            public List<float> HomingRate;
            public List<float> HomingDuration;
            public List<float> LaserDuration;
            public List<float> DamageMultiplier;
            public List<float> DamageDuration;
            public List<float> MagnetDuration;
            public List<float> MagnetRadius;
            public List<float> RepairValue;
            public List<float> ShieldDuration;
            public List<float> TriShotDuration;

            public float HomingDotWeight;
            public float HomingDistanceWeight;

            /// <summary>
            /// Per boost, the price of the upgrade from each level to the next (index = current level).
            /// </summary>
            public Dictionary<CarUtilities.ePickup, List<sCostTuple>> UpgradeCosts;
        }

        public struct sCostTuple
        {
            public int Cost;
            public eCurrencies CurencyType;
        }

        public override string Filename
        {
            get { return FILENAME; }
        }

        protected override void LoadFromJsonFile(JSONFile jsonFile)
        {
            if (jsonFile != null)
            {
                ActiveConfig = JsonConvert.Deserialize<sBoostConfig>(jsonFile.ToJson());
            }
        }
    }
}
