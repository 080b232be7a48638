/*
 * Plays the FTUX death sequence: it slows time, puts the car into dialogue, pauses the car after a
 * short delay and shows the dialogue panel's taunt. When the panel finishes it invokes and clears
 * its one-shot callback, restores normal time and, after a further delay, tells GameOverController
 * the UI step is done. Both timers are advanced in Update, so they only run while this component
 * is active.
 */
using System;

using UnityEngine;

using TelraTia.BBDrift.Common;


namespace TelraTia.BBDrift.GameScene
{
    public class GameOverFTUXHandler : MonoBehaviour
    {
        private const string DEFEATED_FTUX_LOCALIZED_KEY = "FTUX_MEGATRON_PHRASE_NO_TIME";

        private const float DEFEATED_FTUX_PANEL_DELAY = 1.5f;
        private const float STOP_FIRING_DELAY = 1.7f;
        private const float FLY_AWAY_MEGATRON_DELAY = 2f;
        private const float TARGET_TIMESCALE_ON_DEATH = 0.3f;
        private const float TARGET_TIMESCALE_ON_END = 1f;
        private const float TIME_SLOWDOWN_DURATION = 1f;
        private const float TIME_SPEED_UP_DURATION = 0.1f;

        public Action OnMegatronFTUXPanelDone;

        [SerializeField]
        private GameOverController m_GameOverController;

        private PlayerCar m_PlayerCar;
        private BBDriftTimer m_DelayTimer = new BBDriftTimer(FLY_AWAY_MEGATRON_DELAY, false);
        private BBDriftTimer m_StopFiringDelayTimer = new BBDriftTimer(STOP_FIRING_DELAY, false);

        /// <summary>
        /// Looked up on first use and cached.
        /// </summary>
        private PlayerCar PlayerCar
        {
            get
            {
                if (m_PlayerCar == null)
                {
                    m_PlayerCar = InGameServiceLocator.Instance.GetService<PlayerCar>();
                }

                return m_PlayerCar;
            }
        }


        private void Update()
        {
            m_DelayTimer.Update();
            m_StopFiringDelayTimer.Update();
        }

        private void OnDestroy()
        {
            m_DelayTimer.m_OnDone = null;
            m_StopFiringDelayTimer.m_OnDone = null;
        }

        public void OnPlayedDied()
        {
            SingletonComponent<TimeScaler>.Instance.SetTargetTimeScale(TARGET_TIMESCALE_ON_DEATH, TIME_SLOWDOWN_DURATION);
            PlayerCar.GoToDialogue();

            m_StopFiringDelayTimer.Start(STOP_FIRING_DELAY);

            // Removing before adding keeps a single subscription if the sequence is started again.
            m_StopFiringDelayTimer.m_OnDone -= StopFiring;
            m_StopFiringDelayTimer.m_OnDone += StopFiring;

            // This flag sends GameOverController's first-loop branch to the defeat path instead of
            // reloading the game scene.
            SaveManager.Instance.FTUXReachedMegatron = true;

            GameModes.Bosses.MegatronDialoguePanel panel = SingletonComponent<PersistentObjectManager>.Instance.MegatronDialoguePanel;
            panel.OnSequenceCompleted += OnPanelAnimationDone;
            panel.PlayMegatronInGameTaunt(DEFEATED_FTUX_LOCALIZED_KEY, DEFEATED_FTUX_PANEL_DELAY);
        }

        public void FTUXMegatronEndFight()
        {
            m_GameOverController.ForcePlayerDied();
        }

        private void StopFiring()
        {
            PlayerCar.PauseForDialogue();
        }

        private void OnPanelAnimationDone()
        {
            // Invoked once and then cleared, so later listeners must subscribe again.
            OnMegatronFTUXPanelDone?.Invoke();
            OnMegatronFTUXPanelDone = null;

            SingletonComponent<TimeScaler>.Instance.SetTargetTimeScale(TARGET_TIMESCALE_ON_END, TIME_SPEED_UP_DURATION);

            m_DelayTimer.Start(FLY_AWAY_MEGATRON_DELAY);

            m_DelayTimer.m_OnDone -= OnUIGameOverSequenceDone;
            m_DelayTimer.m_OnDone += OnUIGameOverSequenceDone;
        }

        private void OnUIGameOverSequenceDone()
        {
            m_GameOverController.OnUIGameOverSequenceDone();
        }
    }
}
