/*
 * Deserializes the remote dynamic configuration under the "MortarPatternConfig" key into two lists
 * of mortar shot patterns, each an ID with a difficulty level, and a random wander range.
 */
namespace TelraTia.BBDrift.Configs
{
	using TelraTia.Configurations;
	using TelraTia.JsonUtilities;
	using GameScene;
	using System.Collections.Generic;
	using UnityEngine;
	using Utilities;

	public class MortarPatternConfig : SwrveDynamicConfiguration
	{
		public const string DATA_SERVER_CLIENT_KEY = "MortarPatternConfig";

		protected override string Key { get { return DATA_SERVER_CLIENT_KEY; } }

		public sMortarPatternConfig ActiveConfig;

		protected override void LoadFromJsonFile (JSONFile jsonFile)
		{
			// A null file leaves ActiveConfig as it was.
			if (jsonFile != null)
			{
				ActiveConfig = JsonConvert.Deserialize<sMortarPatternConfig>(jsonFile.ToJson());
			}
		}

        public struct sMortarPatternConfig
        {
            public List<MortarShotPattern> ShotPatterns;
            public Vector2 RandomWanderRange;
            public List<MortarShotPattern> ContinuousShotPatterns;
        }

        public struct MortarShotPattern
        {
            public string ID;
            public int DifficultyLevel;
        }
    }
}
