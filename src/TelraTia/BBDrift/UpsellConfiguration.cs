using TelraTia.BBDrift.Common;
using TelraTia.JsonUtilities;

namespace TelraTia.BBDrift
{
    /// <summary>
    /// The upsells' tuning: forced-ad pacing, the backup ad's cooldown and the starter pack's availability.
    /// </summary>
    public class UpsellConfiguration : ABTestableConfiguration
    {
        public const string FILENAME = "Upsell";

        public sUpsellConfigData UpsellConfigData;

        public struct sUpsellConfigData
        {
            public int LoopsBetweenForcedAds;
            public int BackupAdCooldownMinutes;
            public sStarterPackData StarterPackData;
        }

        public struct sStarterPackData
        {
            public int DaysAvailableAfterOnboarding;
        }

        public override string Filename
        {
            get { return FILENAME; }
        }

        protected override bool CanRefresh
        {
            get { return true; }
        }

        protected override void LoadFromJsonFile(JSONFile jsonFile)
        {
            if (jsonFile != null)
            {
                UpsellConfigData = JsonConvert.Deserialize<sUpsellConfigData>(jsonFile.ToJson());
            }
        }
    }
}
