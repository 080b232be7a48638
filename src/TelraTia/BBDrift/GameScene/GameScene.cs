using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.ExecutionOrder;
using TelraTia.BBDrift.GameModes;
using TelraTia.BBDrift.WorldWideEvents;
using TelraTia.SeededRandom;
using UnityEngine;
using Random = TelraTia.SeededRandom.Random;

namespace TelraTia.BBDrift.GameScene
{
    /// <summary>
    /// The game scene's root, which starts a run: it seeds the root random and takes the run's random from it (on
    /// Awake, before the scene's objects ask for theirs), loads the run's assets, and once they are loaded starts the
    /// game modes, hands the random to the game over, and starts the game loop and the intro. The world-wide event counts the run's hits from then until the scene ends, and shows
    /// its toasts on the scene's notification panel.
    /// </summary>
    public class GameScene : MonoBehaviour, ISeed
    {
        [SerializeField]
        private NotificationPanel m_NotificationPanel;

        [SerializeField]
        private GameOverController m_GameOverController;

        private Random m_Random;

        /// <summary>
        /// The run's random, from which the scene's objects take their own.
        /// </summary>
        public Random Random
        {
            get { return m_Random; }
        }

        private void Awake()
        {
            RandomInitializer randomInitializer = ScriptableObject.CreateInstance<RandomInitializer>();
            randomInitializer.Load();

            m_Random = Root.GetRandomInstance(this);
        }

        private void Start()
        {
            LoadingManager loadingManager = SingletonComponent<LoadingManager>.Instance;
            loadingManager.OnLoadingDone += OnLoadingDone;
            loadingManager.Load();
        }

        private void OnDestroy()
        {
            ExecutionOrderParent.IsGameSceneRunning = false;
            if (!EventManager.IsInstanceNull)
            {
                EventManager.Instance.OnExitGameScene();
            }
        }

        #region ISeed

        public void SeedRandom(Random random)
        {
            m_Random = random.GetRandomInstance(this);
        }

        public int GetSeedOffset()
        {
            return 0;
        }

        #endregion

        private void OnLoadingDone()
        {
            GameModeController gameModeController = InGameServiceLocator.Instance.GetService<GameModeController>();
            gameModeController.SeedRandom(m_Random);
            gameModeController.Initialize();
            m_GameOverController.Random = m_Random;

            ExecutionOrderParent.IsGameSceneRunning = true;
            EventManager.Instance.OnEnterGameScene(m_NotificationPanel);

            InGameServiceLocator.Instance.GetService<PauseController>().ShowIntroFromLoading();
        }
    }
}
