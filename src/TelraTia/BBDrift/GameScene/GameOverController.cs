/*
 * Runs the end of a run: on health depletion it waits for two preparation steps, the player's
 * death sequence and the UI sequence, and when both have reported it builds the run's GameOverData
 * and picks the next flow action. A first-loop run that has not yet reached the FTUX point reloads
 * the game scene; a boss defeat updates statistics, saves boss results and goes to a crate reward;
 * any other defeat opens the game over popup. RevivePlayer, reached directly or through a
 * REVIVE_PLAYER flow notification, clears both preparation flags and restores the car with the
 * backup character. m_PreviouslyUsedCharacters collects each character used this run and filters
 * the backup choices.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.Score;
using TelraTia.BBDrift.GameOver;
using TelraTia.BBDrift.GameModes;
using TelraTia.BBDrift.GameEvents;
using TelraTia.BBDrift.FTUX;
using TelraTia.BBDrift.Crate;
using TelraTia.BBDrift.PlayerInsights;
using TelraTia.BBDrift.BossProgression;
using TelraTia.SeededRandom;


namespace TelraTia.BBDrift.GameScene
{
    public class GameOverController : MonoBehaviour, IObserver
    {
        [SerializeField]
        private CurrencyUpdater m_CurrencyUpdater;
        [SerializeField]
        private DistanceTracker m_DistanceTracker;
        [SerializeField]
        private GameOverFTUXHandler m_FTUXHandler;

        /// <summary>
        /// Set only by RevivePlayer with isFreeContinue true and never cleared here; passed to the
        /// popup under FREE_CONTINUE_USED_KEY.
        /// </summary>
        private bool m_UsedFreeContinue = false;
        private PlayerCar m_PlayerCar;
        private PostProcessEffect m_GameSceneCapture;

        /// <summary>
        /// Both flags must be true before GoToGameOverScenes runs on a defeat; RevivePlayer clears
        /// them.
        /// </summary>
        private bool m_PlayerGameOverPrepDone = false;
        private bool m_UISequenceGameOverPrepDone = false;
        /// <summary>
        /// Kept newest first: it starts with the previously selected character, and each revive
        /// inserts the backup character at index 0.
        /// </summary>
        private List<CarUtilities.eCars> m_PreviouslyUsedCharacters = new List<CarUtilities.eCars>();

        /// <summary>
        /// Static and read by RevivePlayer; it is assigned outside this class.
        /// </summary>
        public static CarUtilities.eCars CharacterCalledForBackup { get; set; }
        /// <summary>
        /// Only settable from outside; passed on as ParentRandom in the game over data.
        /// </summary>
        public SeededRandom.Random Random { private get; set; }

        private void Awake()
        {
            // Fetched in Awake so Start can subscribe to its health.
            m_PlayerCar = InGameServiceLocator.Instance.GetService<PlayerCar>();
        }

        private void Start()
        {
            m_PlayerCar.Health.OnHealthDepleted += PlayerDied;

            m_PreviouslyUsedCharacters.Add(SingletonComponent<PlayerCarsDataManager>.Instance.PreviouslySelectedCharacter());
            m_GameSceneCapture = CameraManager.Instance.MainCamera.GetComponent<PostProcessEffect>();
            // Registration is skipped when no FlowManager exists, and then OnNotify never receives
            // revive actions.
            if (!FlowManager.IsInstanceNull)
                FlowManager.Instance.RegisterObserver(this);
        }

        private void OnDestroy()
        {
            if (!FlowManager.IsInstanceNull)
                FlowManager.Instance.UnregisterObserver(this);
        }

        public void OnNotify(ISubject subject, object args)
        {
            // Other argument types are ignored; a dictionary lacking "ACTION" makes the indexer
            // throw KeyNotFoundException. Revives started here are never counted as free
            // continues.
            if (args is Dictionary<string, object> flowArgs && "REVIVE_PLAYER".Equals(flowArgs["ACTION"]))
                RevivePlayer();
        }

        public void RevivePlayer(bool isFreeContinue = false)
        {
            // Cleared so a later death again waits for both preparation steps.
            m_PlayerGameOverPrepDone = false;
            m_UISequenceGameOverPrepDone = false;

            // HOOK MISSIONS
            HookReviveMission();

            // Used to overwrite the rewarded ad as we want
            // to still play it, but we need to keep track of
            // whether or not we used it on the game over popup
            if (isFreeContinue)
                m_UsedFreeContinue = true;

            // Example: list [A] and backup B give [B, A], so B is excluded from later backup
            // choices.
            m_PreviouslyUsedCharacters.Insert(0, CharacterCalledForBackup);

            m_PlayerCar.OnPlayerRevived(CharacterCalledForBackup);
            // Health is forced to the configured revive ratio.
            m_PlayerCar.Health.ForceHealthTo(Singleton<GameOverDataManager>.Instance.Data.ReviveHealRatio);

            InGameServiceLocator.Instance.GetService<GameModeController>().OnPlayerRevived();

            InGameServiceLocator.Instance.GetService<HardCurrencySpawnController>().CalledForBackup();
            InGameServiceLocator.Instance.GetService<ScoreController>().LoadCharacterScoreMultiplier();         


            // Pairs with TakeCapture in GoToGameOverPopup.
            m_GameSceneCapture.ReleaseCapture();

        }

        public void OnBossDefeated()
        {
            // Skips the two preparation flags and goes straight to the boss-defeated path.
            GoToGameOverScenes(true);
        }

        public void UpdateStatistics()
        {
            // Each completed loop raises every loop counter by one.
            ++Singleton<GameStatistics>.Instance.LoopsCompleted;
            ++Singleton<GameStatistics>.Instance.LoopsSinceAds;
            ++Singleton<GameStatistics>.Instance.LoopsSinceAdPrompt;
            ++Singleton<GameStatistics>.Instance.LoopsSinceStatUpgrade;

            // A value of -1 is left as is, so this counter only advances once it is 0 or more.
            if (Singleton<GameStatistics>.Instance.LoopsSinceHardCurrencyPurchase > -1)
                ++Singleton<GameStatistics>.Instance.LoopsSinceHardCurrencyPurchase;

            ++Singleton<GameStatistics>.Instance.LoopsSinceLastInAppPurchaseForStarterPack;
            ++Singleton<GameStatistics>.Instance.LoopsSinceLastDoubleCurrency;
            ++Singleton<GameStatistics>.Instance.LoopsSinceLastCharacterUpsell;
            ++Singleton<GameStatistics>.Instance.LoopsSinceLastBackupUpsell;
            ++Singleton<GameStatistics>.Instance.LoopsSinceLastCharacterUnlock;

            // HOOK MISSIONS
            Dictionary<string, object> missionsParameters = new Dictionary<string, object>();
            // Two separate mission events are sent, one keyed by MISSION_KEY and one by
            // OBJECT_ID_KEY, each adding 1.
            missionsParameters.Add("MISSION_KEY", "MissionRoadTrip");
            missionsParameters.Add("ADDED_VALUE_KEY", 1);

            GameEventDispatcher.DispatchEvent(new MissionEvent(missionsParameters));

            // HOOK MENU PROPERTY MISSIONS
            missionsParameters = new Dictionary<string, object>();
            missionsParameters.Add("OBJECT_ID_KEY", "GAME_LOOP_COMPLETED");
            missionsParameters.Add("ADDED_VALUE_KEY", 1);

            GameEventDispatcher.DispatchEvent(new MissionEvent(missionsParameters));
        }

        public void ForcePlayerDied()
        {
            PlayerDied();
        }

        public void OnUIGameOverSequenceDone()
        {
            // The FTUX handler calls this after its delay; PlayerDied calls it directly otherwise.
            m_UISequenceGameOverPrepDone = true;

            SingletonComponent<PersistentObjectManager>.Instance.UnloadMegatronPanel();

            OnGameOverPreparationDone();
        }

        private void HookReviveMission()
        {
            Dictionary<string, object> missionsParameters = new Dictionary<string, object>();
            missionsParameters.Add("MISSION_KEY", "MissionSecondChances");
            missionsParameters.Add("ADDED_VALUE_KEY", 1);

            GameEventDispatcher.DispatchEvent(new MissionEvent(missionsParameters));
        }

        private void PlayerDied()
        {
            bool firstLoop = SingletonComponent<FTUXManager>.Instance.IsFirstLoop;
            bool reachedMeagatronInRun = SingletonComponent<FTUXManager>.Instance.HasReachedFTUXMegatronInRun;
            // On the first loop with the FTUX point reached, the FTUX handler runs and the player
            // step counts as done at once, so the transition waits for the handler's UI callback.
            if (firstLoop && reachedMeagatronInRun)
            {
                m_FTUXHandler.OnPlayedDied();
                OnPlayerGameOverPreparationDone();
                AudioManager.Instance.ResumeAllLoopingSFX();
                AudioManager.Instance.StopAllLoopingSFX();
            }
            else
            {
                // Otherwise the car runs its death sequence and reports back through the callback,
                // while the UI step is marked done at once, so the car's callback decides when the
                // transition happens.
                m_PlayerCar.OnPlayerDeath(OnPlayerGameOverPreparationDone);
                OnUIGameOverSequenceDone();

                // Looping effects are resumed before being stopped, then music and UI music are
                // stopped.
                AudioManager.Instance.ResumeAllLoopingSFX();
                AudioManager.Instance.StopAllLoopingSFX();
                AudioManager.Instance.MusicPaused = false;
                AudioManager.Instance.StopMusic(true);
                AudioManager.Instance.StopUIMusic();
            }
        }

        private void OnPlayerGameOverPreparationDone()
        {
            m_PlayerGameOverPrepDone = true;
            OnGameOverPreparationDone();
        }

        private void OnGameOverPreparationDone()
        {
            // Whichever step reports second triggers the transition; the first does nothing.
            if (m_PlayerGameOverPrepDone && m_UISequenceGameOverPrepDone)
                GoToGameOverScenes(false);
        }

        private void GoToGameOverScenes(bool bossDefeated)
        {
            InGameServiceLocator inServiceLocator = InGameServiceLocator.Instance;
            ScoreController scoreController = inServiceLocator.GetService<ScoreController>();
            List<CarUtilities.eCars> availableCallForBackupCharacters = new List<CarUtilities.eCars>();
            // Collects every unlocked character not yet used this run. Example: values A, B, C all
            // unlocked and used list [A] give [B, C].
            foreach (CarUtilities.eCars character in (CarUtilities.eCars[])System.Enum.GetValues(typeof(CarUtilities.eCars)))
            {
                if (SingletonComponent<PlayerCarsDataManager>.Instance.HasUnlockedCharacter(character)
                    && !m_PreviouslyUsedCharacters.Contains(character))
                {
                    availableCallForBackupCharacters.Add(character);
                }
            }

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            GameOverPopupView.GameOverData dataToLoad = new GameOverPopupView.GameOverData()
            {
                TotalScore = scoreController.TotalScore,
                HighScore = scoreController.HighScore,
                SoftCurrencyCollected = m_CurrencyUpdater.GetAmount<SoftCurrency>(),
                HardCurrencyCollected = m_CurrencyUpdater.GetAmount<HardCurrency>(),
                DistanceTravelled = scoreController.ScoreTotalPerType[ScoreController.eScoreType.DISTANCE],
                HavocPoints = scoreController.HavocPoints,
                PreviouslyKOdCharacters = m_PreviouslyUsedCharacters.ToArray(),
                AvailableCallForBackupCharacters = availableCallForBackupCharacters.ToArray(),
                ParentRandom = Random,
                BossDefeated = bossDefeated,
                BossScoreTarget = inServiceLocator.GetService<GameModeController>().BossScoreTarget,
                EndSegment = inServiceLocator.GetService<GameModeController>().PlayersActiveSegmentName
            };

            parameters.Add("IN_GAME_RUN_DATA_KEY", dataToLoad);

            //Check Meagatron Defeat FTUX
            if (SingletonComponent<FTUXManager>.Instance.IsFirstLoop)
            {
                if (!SaveManager.Instance.FTUXReachedMegatron)
                {
                    // Before the FTUX point is reached, a first-loop run only reloads the game
                    // scene and returns, skipping statistics, FTUX phase updates and the popup.
                    FlowManager.Instance.TriggerAction("GO_TO_GAME_SCENE", parameters, null, LoadSceneMode.Additive);
                    return;
                }
                else
                {
                    // Once it is reached, the first-loop defeat is flagged in the parameters and
                    // loop statistics are counted.
                    parameters.Add("FIRST_LOOP_DEFEAT", true);
                    UpdateStatistics();
                }
            }

            // FTUX_NOTE: This will complete the FTUX sequence, essentially identifying 
            // that the first two game loops are done so we never show the FTUX for those again
            CheckFTUXState();

            if (bossDefeated)
            {
                UpdateStatistics();
                BossData activeBoss = Singleton<BossDataManager>.Instance.GetActiveBoss();

                // Gameplay Telemetry - Complete - On Game Loop Complete
                {
                    // Telemetry reports a completed run with the end segment and run percentage,
                    // plus the currencies earned.
                    InGameTelemetryData inGameTelemetryData = InGameServiceLocator.Instance.GetService<GameModeController>().TelemetryData;
                    inGameTelemetryData.RunEnded(true, dataToLoad.EndSegment, dataToLoad.RunPercentage);
                    inGameTelemetryData.RewardedGiven(dataToLoad.SoftCurrencyCollected, dataToLoad.HardCurrencyCollected);
                }

                // Everything after this check, including saving the boss results and the crate
                // transition, runs only when an active boss exists.
                if (activeBoss != null)
                {
                    // User Property track the beaten bosses
                    Singleton<UserPropertyTracking>.Instance.BossFightEnded(activeBoss.BossName);

                // Reset Defeat Count Special HardCurrency
                Singleton<PlayerProfile>.Instance.CurrentPlayerProfile.PlayerDefeatCount = 0;

                // Example: DifficultyLevel 3 gives 2; level 0 gives max(0, -1) = 0.
                int lastDefeatedBossIndex = Mathf.Max(0, activeBoss.DifficultyLevel - 1);
                activeBoss.UpdateState(BossData.eBossState.DEFEATED);

                // Three values are saved under these keys: a true flag, the defeated boss's name
                // and the index computed above.
                SaveManager.Instance.Save("BossSequenceToShow", true);
                SaveManager.Instance.Save("LastDefeatedBoss", activeBoss.BossName);
                SaveManager.Instance.Save("LastDefeatedBossIndex", lastDefeatedBossIndex);

                CrateConfig.sRewardInfo crateRewards = activeBoss.Reward;
                // The crate's bonus fields are overwritten with the currency collected this run
                // before being passed on.
                crateRewards.SoftCurrencyBonus = m_CurrencyUpdater.GetAmount<SoftCurrency>();
                crateRewards.HardCurrencyBonus = m_CurrencyUpdater.GetAmount<HardCurrency>();

                parameters.Add("RewardInfo", new List<CrateConfig.sRewardInfo>() { crateRewards });
                parameters.Add("CrateVisual", new List<CrateConfig.VisualType>() { CrateConfig.VisualType.DECEPTICON });
                GoToCrateReward(parameters);
                }
            }
            else
            {
                parameters.Add("FREE_CONTINUE_USED_KEY", m_UsedFreeContinue);
                GoToGameOverPopup(parameters);
            }
        }

        private void GoToGameOverPopup(Dictionary<string, object> parameters)
        {
            // Captures the game scene before opening the popup; RevivePlayer releases it.
            m_GameSceneCapture.TakeCapture();
            FlowManager.Instance.TriggerAction("GO_TO_GAME_OVER", parameters, null, LoadSceneMode.Additive);
        }

        private void GoToCrateReward(Dictionary<string, object> parameters)
        {
            global::Telemetry.Run_Completed_RewardEarned();
            FlowManager.Instance.TriggerAction("FREE_CRATE", parameters, null, LoadSceneMode.Additive);
        }


        private void CheckFTUXState()
        {
            // The first-loop phase completes both the first and second phases; second, third and
            // fourth each complete only themselves; any other phase is left unchanged.
            if (SingletonComponent<FTUXManager>.Instance.CurrentPhase == eFTUXStateId.FIRST_LOOP_STATE)
            {
                SingletonComponent<FTUXManager>.Instance.CompletedPhase(eFTUXStateId.FIRST_LOOP_STATE);
                SingletonComponent<FTUXManager>.Instance.CompletedPhase(eFTUXStateId.SECOND_LOOP_STATE);
            }
            else if (SingletonComponent<FTUXManager>.Instance.CurrentPhase == eFTUXStateId.SECOND_LOOP_STATE)
            {
                SingletonComponent<FTUXManager>.Instance.CompletedPhase(eFTUXStateId.SECOND_LOOP_STATE);
            }
            else if (SingletonComponent<FTUXManager>.Instance.CurrentPhase == eFTUXStateId.THIRD_LOOP_STATE)
            {
                SingletonComponent<FTUXManager>.Instance.CompletedPhase(eFTUXStateId.THIRD_LOOP_STATE);
            }
            else if (SingletonComponent<FTUXManager>.Instance.CurrentPhase == eFTUXStateId.FOURTH_LOOP_STATE)
            {
                SingletonComponent<FTUXManager>.Instance.CompletedPhase(eFTUXStateId.FOURTH_LOOP_STATE);
            }
        }
    }
}
