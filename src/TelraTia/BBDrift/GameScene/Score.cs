using UnityEngine;
using UnityEngine.UI;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.GameEvents;
using TelraTia.BBDrift.Score;

/// <summary>
/// Score Subclass of Boost Component
/// </summary>
namespace TelraTia.BBDrift.GameScene
{
    /// <summary>
    /// Score Boost Class
    /// </summary>
    public class Score : Boost
    {
        #region Private Members
        /// <summary>
        /// Reference to the score controller
        /// </summary>
        private ScoreController m_ScoreController;
        #endregion

        #region Public Properties

        /// <summary>
        /// Property to get the Boost Duration
        /// </summary>
        /// <value>Boost Duration</value>
        public override float Duration
        {
            get
            {
                // The pickup level indexes the config array, so it must be below that array's
                // length. It is read on every access.
                return Singleton<ConfigLoader>.Instance.BoostConfig.ActiveConfig.ScoreDuration[Singleton<BoostDataManager>.Instance.PickupLevel(m_PickupType)];
            }
        }

        /// <summary>
        /// Score type property
        /// </summary>
        /// <value>Score type</value>
        public override eType BoostType
        {
            get
            {
                return eType.SCORE;
            }
        }
        #endregion
        protected override void InternalInit()
        {
            base.InternalInit();
            m_ScoreController = InGameServiceLocator.Instance.GetService<ScoreController>();
            // Score pickups created after the boss score is reached are hidden straight away.
            if(m_ScoreController.BossScoreReached)
            {
                gameObject.SetActive(false);
            }
        }
        public override void UpdateBoost()
        {
            base.UpdateBoost();
            // A score boost still running when the boss score is reached is ended at once.
            if(m_ScoreController.BossScoreReached)
            {
                ForceEndBoost();
            }
        }
    }
}
