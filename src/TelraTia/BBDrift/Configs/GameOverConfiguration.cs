/*
 * Reads game-over settings under the server key GameOver into one GameOverConfigData that is
 * replaced on each load. The settings are a reward bonus multiplier, a continue countdown, a list
 * of hard-currency continue costs and a revive heal ratio.
 */
using System.Collections;
using System.Collections.Generic;
using TelraTia.BBDrift.Common;
using TelraTia.JsonUtilities;

namespace TelraTia.BBDrift.Configs
{
    public class GameOverConfiguration : GameplayABTestableConfiguration
    {
        private const string DATA_SERVER_CLIENT_KEY = "GameOver";

        private const string REWARD_BONUS_KEY = "RewardBonusMultiplier";
        private const string CONTINUE_COUNTDOWN_KEY = "ContinueCountdownDuration";
        private const string CONTINUE_HARD_CURRENCY_COSTS_KEY = "ContinueHardCurrencyCosts";
        private const string REVIVE_HEAL_RATIO_KEY = "ReviveHealRatio";

        /// <summary>
        /// Values are set only through the constructor.
        /// </summary>
        public struct GameOverConfigData
        {
            public GameOverConfigData(float rewardBonusMultiplier, int continueCountdownDuration, int[] continueHardCurrencyCosts, float reviveHealRatio)
            {
                RewardBonusMultiplier = rewardBonusMultiplier;
                ContinueCountdownDuration = continueCountdownDuration;
                ContinueHardCurrencyCosts = continueHardCurrencyCosts;
                ReviveHealRatio = reviveHealRatio;
            }

            public float RewardBonusMultiplier { get; private set; }
            public int ContinueCountdownDuration { get; private set; }
            public int[] ContinueHardCurrencyCosts { get; private set; }
            public float ReviveHealRatio { get; private set; }
        }

        public GameOverConfigData Data { get; private set; }

        public override string Filename
        {
            get
            {
                return DATA_SERVER_CLIENT_KEY;
            }
        }

        /// <summary>
        /// Expects a non-null file, since it is read without a check. Missing scalar keys fall back
        /// to 0, and a missing or null cost list gives an empty array rather than null.
        /// </summary>
        protected override void LoadFromJsonFile(JSONFile jsonFile)
        {
            List<int> continueCosts = new List<int>();
            if (jsonFile.ContainsKey(CONTINUE_HARD_CURRENCY_COSTS_KEY))
            {
                ArrayList costsList = (ArrayList)jsonFile.GetObjectValue(CONTINUE_HARD_CURRENCY_COSTS_KEY, null);
                if (costsList != null)
                {
                    for (int i = 0; i < costsList.Count; i++)
                    {
                        // Each element must be boxed as a double, since unboxing to any other type
                        // throws InvalidCastException; the int cast then truncates, so 2.9 becomes
                        // 2.
                        continueCosts.Add((int)(double)costsList[i]);
                    }
                }
            }

            Data = new GameOverConfigData(jsonFile.GetFloatValue(REWARD_BONUS_KEY, 0f),
                                          jsonFile.GetIntValue(CONTINUE_COUNTDOWN_KEY, 0),
                                          continueCosts.ToArray(),
                                          jsonFile.GetFloatValue(REVIVE_HEAL_RATIO_KEY, 0f));
        }
    }
}
