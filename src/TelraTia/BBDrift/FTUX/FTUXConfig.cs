using System.Collections.Generic;
using TelraTia.BBDrift.Common;
using TelraTia.JsonUtilities;

namespace TelraTia.BBDrift.FTUX
{
    /// <summary>
    /// The tuning of the first-time-user experience: the starting character and funds, the onboarding states and
    /// missions, the forced second character and the first boss fight's overrides.
    /// </summary>
    public class FTUXConfig : ABTestableConfiguration
    {
        public const string FILENAME = "FTUX";

        public sFTUXConfig ActiveConfig;

        public struct sFTUXConfig
        {
            public string StartingCharacter;
            public Dictionary<CarUtilities.eStat, int> StartingCharacterStats;
            public int StartingFuel;
            public int StartingHardCurrency;
            public int StartingSoftCurrency;

            public bool ForceSecondCharacterUnlock;
            public bool GiveFreeCurrencyForSecondCharacter;
            public string ForcedSecondCharacter;

            /// <summary>
            /// The onboarding states (eFTUXOnboardingStateId names), in the order they are played.
            /// </summary>
            public List<string> OnboardingStates;

            /// <summary>
            /// The missions offered, in order, before the regular ones.
            /// </summary>
            public List<MissionData> OnboardingMissions;

            public float FirstBossDamageOverride;
            public float FirstBossHealthOverride;
            public float FirstBossFightDurationBeforeForceEnd;
            public float FirstBossMinHealthRatioBeforeForceEnd;
        }

        public override string Filename
        {
            get { return FILENAME; }
        }

        // The onboarding missions' keys are marked by FTUXManager when it loads: a reload would undo that mid-session.
        protected override bool CanRefresh
        {
            get { return false; }
        }

        protected override void LoadFromJsonFile(JSONFile jsonFile)
        {
            if (jsonFile != null)
            {
                ActiveConfig = JsonConvert.Deserialize<sFTUXConfig>(jsonFile.ToJson());
            }
        }
    }
}
