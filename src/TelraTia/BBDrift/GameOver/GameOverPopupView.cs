using System.Collections.Generic;
using TelraTia.BBDrift.Currencies;
using TMPro;
using UnityEngine;

namespace TelraTia.BBDrift.GameOver
{
    /// <summary>
    /// The game-over screen, reached once the player gives up calling for backup: it shows the results of the run it
    /// is loaded with (IN_GAME_RUN_DATA_KEY).
    /// </summary>
    public class GameOverPopupView : View
    {
        #region Nested Types

        /// <summary>
        /// The results of a run, as the game-over popups show them.
        /// </summary>
        public class GameOverData
        {
            public int TotalScore { get; set; }
            public int HighScore { get; set; }
            public int SoftCurrencyCollected { get; set; }
            public int HardCurrencyCollected { get; set; }
            public int DistanceTravelled { get; set; }
            public int HavocPoints { get; set; }
            public int BossScoreTarget { get; set; }
            public CarUtilities.eCars[] PreviouslyKOdCharacters { get; set; }
            public IEnumerable<CarUtilities.eCars> AvailableCallForBackupCharacters { get; set; }
            public SeededRandom.Random ParentRandom { get; set; }
            public bool BossDefeated { get; set; }
            public string EndSegment { get; set; }

            /// <summary>
            /// How far the run went towards the boss's score target, in percent (0 to 100).
            /// </summary>
            public int RunPercentage
            {
                get { return BossScoreTarget > 0 ? Mathf.Clamp(TotalScore * 100 / BossScoreTarget, 0, 100) : 0; }
            }
        }

        #endregion

        #region Consts

        private const string IN_GAME_RUN_DATA_KEY = "IN_GAME_RUN_DATA_KEY";

        #endregion

        #region Variables

        [SerializeField]
        private TextMeshPro m_ScoreText;

        [SerializeField]
        private TextMeshPro m_HighScoreText;

        [SerializeField]
        private TextMeshPro m_DistanceText;

        [SerializeField]
        private TextMeshPro m_SoftCurrencyText;

        [SerializeField]
        private TextMeshPro m_HardCurrencyText;

        #endregion

        #region View Life

        public override void OnViewLoaded(Dictionary<string, object> parameters)
        {
            base.OnViewLoaded(parameters);

            if (parameters != null && parameters.ContainsKey(IN_GAME_RUN_DATA_KEY))
            {
                GameOverData data = (GameOverData)parameters[IN_GAME_RUN_DATA_KEY];
                m_ScoreText.text = data.TotalScore.FormatAmount();
                m_HighScoreText.text = data.HighScore.FormatAmount();
                m_DistanceText.text = data.DistanceTravelled.FormatAmount();
                m_SoftCurrencyText.text = data.SoftCurrencyCollected.FormatAmount();
                m_HardCurrencyText.text = data.HardCurrencyCollected.FormatAmount();
            }
        }

        #endregion
    }
}
