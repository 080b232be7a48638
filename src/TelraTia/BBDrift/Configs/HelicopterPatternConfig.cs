/*
 * Reads the remote dynamic configuration stored under the "HeliPatternConfig" key into a list of
 * pattern IDs with difficulties, which FlyingBossEntity.LoadConfigs matches against its own
 * patterns.
 */
namespace TelraTia.BBDrift.Configs
{
	using TelraTia.Configurations;
	using TelraTia.JsonUtilities;
	using GameScene;
	using System.Collections.Generic;
	using Utilities;

	public class HelicopterPatternConfig : SwrveDynamicConfiguration
	{
		public const string DATA_SERVER_CLIENT_KEY = "HeliPatternConfig";

		protected override string Key { get { return DATA_SERVER_CLIENT_KEY; } }

		public HeliPatternConfig ActiveConfig;

		protected override void LoadFromJsonFile (JSONFile jsonFile)
		{
			// A null file leaves ActiveConfig unchanged, so before any load its Patterns list is
			// null.
			if (jsonFile != null)
			{
				ActiveConfig = JsonConvert.Deserialize<HeliPatternConfig>(jsonFile.ToJson());
			}
		}

        public struct HeliPatternConfig
        {
            public List<Pattern> Patterns;
        }

        public struct Pattern
        {
            public string ID;
            public int Difficulty;
        }
    }
}
