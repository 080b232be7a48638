using TelraTia.JsonUtilities;
using UnityEngine;

namespace TelraTia.BBDrift
{
    /// <summary>
    /// Global difficulty multipliers on the health and damage of bosses and road objects, read from the data file
    /// Resources/Configs/GlobalDifficultyScaler (a multiplier left out of it is 1).
    /// </summary>
    public class GlobalDifficultyScaler : Singleton<GlobalDifficultyScaler>
    {
        private const string DATA_RESOURCE_PATH = "Configs/GlobalDifficultyScaler";

        private const string BOSS_HEALTH_MULTIPLIER_KEY = "BossHealthMultiplier";
        private const string BOSS_DAMAGE_MULTIPLIER_KEY = "BossDamageMultiplier";
        private const string OBJECT_HEALTH_MULTIPLIER_KEY = "ObjectHealthMultiplier";
        private const string OBJECT_DAMAGE_MULTIPLIER_KEY = "ObjectDamageMultiplier";

        private const float DEFAULT_MULTIPLIER = 1f;

        public float BossHealthMultiplier { get; private set; }
        public float BossDamageMultiplier { get; private set; }
        public float ObjectHealthMultiplier { get; private set; }
        public float ObjectDamageMultiplier { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            JSONFile data = ScriptableObject.CreateInstance<JSONFile>();
            data.FromJson(Resources.Load<TextAsset>(DATA_RESOURCE_PATH).text);

            BossHealthMultiplier = data.GetFloatValue(BOSS_HEALTH_MULTIPLIER_KEY, DEFAULT_MULTIPLIER);
            BossDamageMultiplier = data.GetFloatValue(BOSS_DAMAGE_MULTIPLIER_KEY, DEFAULT_MULTIPLIER);
            ObjectHealthMultiplier = data.GetFloatValue(OBJECT_HEALTH_MULTIPLIER_KEY, DEFAULT_MULTIPLIER);
            ObjectDamageMultiplier = data.GetFloatValue(OBJECT_DAMAGE_MULTIPLIER_KEY, DEFAULT_MULTIPLIER);
        }
    }
}
