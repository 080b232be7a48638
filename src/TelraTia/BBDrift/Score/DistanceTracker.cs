using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.ExecutionOrder;
using TelraTia.BBDrift.GameEvents;
using TelraTia.BBDrift.GameScene;
using UnityEngine;

namespace TelraTia.BBDrift.Score
{
    /// <summary>
    /// Tracks the distance the player drives while the run goes, and scores it: one DISTANCE score event (without a
    /// floating score) each time the score configuration's distance increment is covered.
    /// </summary>
    public class DistanceTracker : MonoBehaviour
    {
        private PlayerCar m_PlayerCar;
        private ScoreConfig m_Config;
        private float m_UnscoredDistance;

        private void Start()
        {
            m_PlayerCar = InGameServiceLocator.Instance.GetService<PlayerCar>();
            m_Config = Singleton<ConfigLoader>.Instance.ScoreConfig;
        }

        private void Update()
        {
            if (!ExecutionOrderParent.IsGameSceneRunning)
            {
                return;
            }

            m_UnscoredDistance += m_PlayerCar.VerticalSpeed * Time.deltaTime;

            while (m_UnscoredDistance >= m_Config.DistanceScoreIncrement)
            {
                m_UnscoredDistance -= m_Config.DistanceScoreIncrement;

                ScoreEvent scoreEvent = new ScoreEvent(ScoreController.eScoreType.DISTANCE);
                scoreEvent.ShouldShowScoreVisual = false;
                GameEventDispatcher.DispatchEvent(scoreEvent);
            }
        }
    }
}
