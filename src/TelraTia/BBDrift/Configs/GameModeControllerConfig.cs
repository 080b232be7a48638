using System.Collections.Generic;
using TelraTia.BBDrift.Common;
using TelraTia.JsonUtilities;

namespace TelraTia.BBDrift.Configs
{
    /// <summary>
    /// The pacing of a run's game modes: the share of the run each mode aims for, the length overrides of given
    /// mode/biome pairs, the mortar fight's top speed and how long the car may stay on the sidewalk.
    /// </summary>
    public class GameModeControllerConfig : GameplayABTestableConfiguration
    {
        public const string FILENAME = "GameModeConfig";

        public sGameModeControllerConfig ActiveConfig;

        public struct sGameModeControllerConfig
        {
            public sGameModeConfig GameModeConfig;
        }

        public struct sGameModeConfig
        {
            public float MortarModeMaxSpeed;
            public float ChaseTargetPercent;
            public float DodgeCityTargetPercent;
            public float DodgeDirtTargetPercent;
            public float RobotTargetPercent;
            public float SidewalkStayDurationBeforeDislodge;

            /// <summary>
            /// Lengths (in segment units) that replace a mode's own for one mode and biome.
            /// </summary>
            public List<sGameModeLengthOverride> GameModeLengthOverrides;
        }

        public struct sGameModeLengthOverride
        {
            /// <summary>
            /// The mode and biome, written as SegmentDataManager keys ("DODGING_STATE-CITY").
            /// </summary>
            public string ModeBiomeKey;
            public int LengthOverride;
        }

        public override string Filename
        {
            get { return FILENAME; }
        }

        protected override void LoadFromJsonFile(JSONFile jsonFile)
        {
            if (jsonFile != null)
            {
                ActiveConfig = JsonConvert.Deserialize<sGameModeControllerConfig>(jsonFile.ToJson());
            }
        }
    }
}
