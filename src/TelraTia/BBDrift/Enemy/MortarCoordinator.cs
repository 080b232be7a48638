/*
 * Sets up and starts a mortar boss encounter. BeginMortarSequence does the preparation: it hands
 * the player car and mortar to the onboarding controller and registers with the current game mode
 * state when that state is a boss state. It then moves the mortar to the start anchor, initializes
 * it with health chosen by difficulty, and passes the loaded shot and crater prefabs to the shot
 * controller. Trigger then plays the timeline sequence, and Update waits for the director to
 * report Paused before triggering the mortar once.
 */
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameModes;
using TelraTia.BBDrift.GameScene.Cameras;
using UnityEngine;
using UnityEngine.Playables;

namespace TelraTia.BBDrift.Enemy
{
    public class MortarCoordinator : GameEntityTriggerable
    {
        [Header("Onboarding")]
        [SerializeField]
        private MortarOnboardingController m_OnboardingController;

        [Space]
        [SerializeField]
        private Transform m_StartAnchor;
        [SerializeField]
        private EnemyMortar m_Mortar;
        [SerializeField]
        private MortarShotController m_ShotController;

        [SerializeField]
        protected PlayableDirector m_Timeline;
        [SerializeField]
        protected PlayableAsset m_Sequence;

        private EnemyConfig m_Config;
        /// <summary>
        /// Set by Trigger and cleared by Update, so m_Mortar.Trigger runs once per sequence start.
        /// </summary>
        private bool m_SequenceStarted = false;

        public EnemyMortar Mortar { get { return m_Mortar; } }

        public void BeginMortarSequence()
        {
            if (m_OnboardingController != null)
            {
                m_OnboardingController.Initialize(PlayerCar, m_Mortar);
            }
            var bossModeState = InGameServiceLocator.Instance.GetService<GameModeContext>().CurrentGameModeState as GameModeBossState;
            if (bossModeState != null)
            {
                bossModeState.RegisterBoss(this);
            }
            if (m_Mortar != null)
            {
                if (m_StartAnchor != null)
                {
                    m_Mortar.transform.position = m_StartAnchor.position;
                    m_Mortar.transform.rotation = m_StartAnchor.rotation;
                }

                m_Config = ConfigLoader.Instance.EnemyConfig;
                MortarConfig mortarConfig = ConfigLoader.Instance.MortarConfig;
                var gameModeController = InGameServiceLocator.Instance.GetService<GameModeController>();
                // A difficulty below 1 is raised to 1, so the index computed next is never
                // negative while Health has entries.
                int difficultyIndex = Mathf.Clamp(gameModeController.DifficultyLevel, 1, int.MaxValue);
                // Picks the entry for the difficulty, clamped to the last one: with 3 entries,
                // difficulty 2 gives index 1 and difficulty 5 gives index 2.
                int health = mortarConfig.Health[Mathf.Min(difficultyIndex, mortarConfig.Health.Count) - 1];
                m_Mortar.MortarOnboardingController = m_OnboardingController;
                m_Mortar.Initialize(health, PlayerCar, m_Config, m_Random);
                InitializePrefabs();
            }
        }

        public override void OnRemoved()
        {
            base.OnRemoved();
            if (m_Mortar != null)
            {
                // Clearing the mortar's callbacks stops it from invoking handlers tied to this
                // removed coordinator.
                m_Mortar.OnIntroSequenceComplete = null;
                m_Mortar.OnDeath = null;
            }
        }

        public void OnPlayerRevived()
        {
            m_ShotController.OnPlayerRevived();
        }

        public override void Trigger(GameEntity ge, params Object[] parameters)
        {
            base.Trigger(ge, parameters);
            m_SequenceStarted = true;
            m_Timeline.Play(m_Sequence);
        }

        private void Update()
        {
            if (m_SequenceStarted && m_Timeline.state == PlayState.Paused)
            {
                m_SequenceStarted = false;
                m_Mortar.Trigger();
            }
        }

        private void InitializePrefabs()
        {
            // Scans every loaded resource; if several contain a MortarShot or a MortarCrater, the
            // last one iterated is the one kept.
            foreach (var prefab in m_LoadedResources.Values)
            {
                var go = prefab as GameObject;
                if (go != null)
                {
                    var shot = go.GetComponentInChildren<MortarShot>();
                    if (shot != null)
                    {
                        m_ShotController.ShotPrefab = shot;
                    }

                    var crater = go.GetComponentInChildren<MortarCrater>();
                    if (crater != null)
                    {
                        m_ShotController.CraterPrefab = crater;
                        // The crater prefab itself is initialized with this coordinator's
                        // Colorizer.
                        m_ShotController.CraterPrefab.Initialize(Colorizer);
                    }
                }
            }
        }
    }
}
