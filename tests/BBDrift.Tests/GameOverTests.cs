using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.GameOver;
using TelraTia.BBDrift.GameScene;
using TelraTia.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using BBDrift.Scenes;
using Xunit;
using static BBDrift.Scenes.Prefabs;

namespace BBDrift.Tests
{
    /// <summary>
    /// Pausing a run, ending it (game over, backup, revive, boss defeated) and fuel.
    /// </summary>
    public class GameOverTests : GameTest
    {
        public override void Dispose()
        {
            TelraTia.BBDrift.ExecutionOrder.ExecutionOrderParent.IsGameSceneRunning = false;
            StandIn.SetTouches();
            base.Dispose();
        }

        #region Scene

        /// <summary>
        /// Gives each unset serialized part of the component what its prefab would hold (<see cref="Prefabs.Fill{T}(T, int, Type[])"/>),
        /// two of each in arrays.
        /// </summary>
        private static T Fill<T>(T component, params Type[] filledParts) where T : Component
        {
            return Prefabs.Fill(component, 2, filledParts);
        }

        /// <summary>
        /// A sprite atlas of the given sprites, at one resolution.
        /// </summary>

        /// <summary>
        /// A game scene's pause: the pause controller (a service of the scene) and its menu (asleep until a pause),
        /// and the main camera with the effect that freezes the frame.
        /// </summary>
        private static PauseController BuildPause()
        {
            var root = new GameObject("GameScene");
            root.SetActive(false);
            Camera mainCamera = Child<Camera>(root, "MainCamera");
            SetField(CameraManager.Instance, "m_MainCamera", mainCamera);
            SetField(CameraManager.Instance, "m_GUICamera", Child<Camera>(root, "GUICamera"));
            var effect = mainCamera.gameObject.AddComponent<PostProcessEffect>();
            SetField(effect, "m_Camera", mainCamera);
            Fill(effect);

            PauseMenu menu = Prefabs.PauseMenu(root);
            PauseController controller = Child<PauseController>(root, "PauseController");
            SetField(controller, "m_PauseMenu", menu);
            SetField(root.AddComponent<TelraTia.BBDrift.Common.InGameServiceLocator>(), "m_Services", new MonoBehaviour[] { controller });
            root.SetActive(true);
            StandIn.Step();
            return controller;
        }

        #endregion

        #region Pause

        [Fact]
        public void PauseFreezesTheRunAndResumeRestoresIt()
        {
            PauseController pause = BuildPause();
            var engine = AudioClip.Create("Engine", 44100, 1, 44100, false);
            AudioManager.Instance.PlayLoopingSFX("Engine", null, engine);
            StandIn.Step();
            AudioSource engineSource = Array.Find(AudioManager.Instance.GetComponentsInChildren<AudioSource>(), source => source.clip == engine);
            Camera mainCamera = CameraManager.Instance.MainCamera;
            int resumes = 0;
            pause.OnResume += () => resumes++;
            int frames = 0;
            new TelraTia.Extensions.StoppableCoroutine(pause, CountFrames(() => frames++));

            pause.Pause(PauseController.ePauseType.GAME_SCENE);
            StandIn.Step(30);
            int pausedFrames = frames;
            StandIn.Step(10);

            Assert.True(pause.IsPaused);
            Assert.Equal(pausedFrames, frames);   // pausable coroutines hold
            Assert.Equal(0f, Time.timeScale);
            Assert.False(engineSource.isPlaying);
            Assert.False(mainCamera.enabled);  // the last frame is shown frozen
            Assert.True(pause.transform.parent.Find("PauseMenu").gameObject.activeSelf);

            pause.Resume();
            StandIn.Step(100);   // the menu's outro plays (0.5 s), then the run speeds back up over a second

            Assert.False(pause.IsPaused);
            Assert.Equal(1f, Time.timeScale);
            Assert.True(engineSource.isPlaying);
            Assert.True(mainCamera.enabled);
            Assert.False(pause.transform.parent.Find("PauseMenu").gameObject.activeSelf);
            Assert.Equal(1, resumes);
            Assert.True(frames > pausedFrames);
        }

        private static IEnumerator CountFrames(Action count)
        {
            while (true)
            {
                count();
                yield return null;
            }
        }

        [Fact]
        public void ComingBackToTheGamePausesItAndHoldsResumeForAMoment()
        {
            PauseController pause = BuildPause();

            pause.SendMessage("OnApplicationFocus", true);
            StandIn.Step();

            Assert.True(pause.IsPaused);
            Assert.Equal(0f, Time.timeScale);

            // A tap meant for the lost focus does not resume at once.
            pause.Resume();
            StandIn.Step(60);
            Assert.True(pause.IsPaused);

            pause.Resume();
            StandIn.Step(100);
            Assert.False(pause.IsPaused);
        }

        [Fact]
        public void APauseBlockerHoldsThePauseUntilItIsLifted()
        {
            PauseController pause = BuildPause();
            pause.CanPause = false;   // a transition under way

            pause.Pause(PauseController.ePauseType.GAME_SCENE);
            StandIn.Step(30);

            Assert.Equal(1f, Time.timeScale);
            Assert.False(pause.transform.parent.Find("PauseMenu").gameObject.activeSelf);

            pause.CanPause = true;
            StandIn.Step(30);

            Assert.Equal(0f, Time.timeScale);
            Assert.True(pause.transform.parent.Find("PauseMenu").gameObject.activeSelf);
        }

        #endregion

        #region Menus

        private static FlowManager StartFlow()
        {
            FlowManager flow = BootScene.Build();
            Assert.True(StandIn.StepUntil(() => flow.CurrentView is CharacterSelectView && !flow.IsBusy, 20));
            return flow;
        }

        private static void Settle(FlowManager flow)
        {
            Assert.True(StandIn.StepUntil(() => !flow.IsBusy, 60));
        }

        /// <summary>
        /// The first launch's funds, which the onboarding gives once the character select starts it, spent: the
        /// wallet is the test's own.
        /// </summary>
        private static void SpendFirstLaunchFunds()
        {
            Assert.True(TelraTia.BBDrift.FTUX.FTUXManager.Instance.IsFirstLoop);
            PlayerFunds.SpendCurrency<Fuel>("Test", PlayerFunds.GetAmount<Fuel>());
            PlayerFunds.SpendCurrency<HardCurrency>("Test", PlayerFunds.GetAmount<HardCurrency>());
        }

        #endregion

        #region Game over

        /// <summary>
        /// A run that can end, as the game scene holds it: the run scene with the game-over controller, its trackers,
        /// the hard-currency spawner, the effect that freezes the frame and the scene's root (whose boot the run
        /// scene plays: it stays disabled, and gives its random); Camaro is unlocked, as a backup. The flow has gone
        /// from the character select to the run.
        /// </summary>
        private static RunScene StartEndableRun(out GameOverController gameOver, out FlowManager flow, bool unlockBackup = true)
        {
            TelraTia.SeededRandom.Root.Initialize(1);
            if (unlockBackup)
            {
                PlayerCarsDataManager.Instance.UnlockCar(CarUtilities.eCars.CAMARO, false);
            }
            flow = StartFlow();
            PlayerFunds.GiveCurrency<Fuel>("Test", 1);
            ((CharacterSelectView)flow.CurrentView).OnPlayButtonClicked();
            Settle(flow);

            GameOverController controller = null;
            TelraTia.BBDrift.FTUX.FTUXManager.Instance.SkipFTUX();   // a player past the onboarding
            RunScene.Segment("Start", TelraTia.BBDrift.GameModes.eGameModeStateId.STARTING_STATE, TelraTia.BBDrift.GameModes.eBiomeId.CITY, 2);
            var run = new RunScene(context => SetField(RunScene.State<TelraTia.BBDrift.GameModes.GameModeStartingState>(context, TelraTia.BBDrift.GameModes.eGameModeStateId.STARTING_STATE), "m_LengthInUnits", 100),
                new[] { "Segments/Start" }, extra: scene =>
            {
                var effect = scene.MainCamera.gameObject.AddComponent<PostProcessEffect>();
                SetField(effect, "m_Camera", scene.MainCamera);
                Fill(effect);

                // The car blows up before the run ends.
                scene.Car.GetComponentInChildren<PlayerResourcesManager>(true).CharacterResource[0].m_ExplosionPositionsTimes = new[] { new Vector4(0f, 0f, 0f, 0.1f) };

                var gameScene = PlayerScene.Add<GameScene>(scene.Root, "GameSceneRoot");
                gameScene.enabled = false;
                SetField(scene.Shake, "m_GameScene", gameScene);

                var spawner = PlayerScene.Add<HardCurrencySpawnController>(scene.Root, "HardCurrencySpawner");
                var ftux = PlayerScene.Add<GameOverFTUXHandler>(scene.Root, "GameOverFTUX");
                controller = PlayerScene.Add<GameOverController>(scene.Root, "GameOver");
                SetField(controller, "m_CurrencyUpdater", scene.Currencies);
                SetField(controller, "m_DistanceTracker", PlayerScene.Add<TelraTia.BBDrift.Score.DistanceTracker>(scene.Root, "Distance"));
                SetField(controller, "m_FTUXHandler", ftux);
                SetField(ftux, "m_GameOverController", controller);
                controller.Random = new TelraTia.SeededRandom.Random(1);
                scene.AddService(spawner, false);
                scene.AddService(ftux, false);
            });
            run.Start(1);
            var explosion = new GameObject("Explosion");
            explosion.transform.SetParent(run.Scene.PrefabRoot.transform);
            ParticleSystem.MainModule main = explosion.AddComponent<ParticleSystem>().main;
            main.loop = false;
            main.duration = 0.5f;
            run.Scene.Pool.CreateParticleSystemPool(PlayerScene.EXPLOSION, explosion, 1);
            gameOver = controller;
            return run;
        }

        /// <summary>
        /// Drives a while (into the run's first segment), then loses all health: the run ends in the continue popup.
        /// </summary>
        private static void Die(RunScene run, FlowManager flow)
        {
            run.Drive(20);
            run.Scene.Health.Hit(run.Scene.Health.MaxHealth);
            Assert.True(StandIn.StepUntil(() => flow.CurrentView is GameOverContinuePopupView && !flow.IsBusy, 600));
        }

        /// <summary>
        /// Calls the first backup offered; the popup then closes if the call revives the player.
        /// </summary>
        private static void CallFirstBackup(FlowManager flow)
        {
            View popup = flow.CurrentView;
            popup.GetComponentsInChildren<BackupCharacterPanel>()[0].GetComponentInChildren<TelraTia.BBDrift.FTUXUIButton>().OnButtonFire();
            StandIn.StepUntil(() => flow.CurrentView != popup && !flow.IsBusy, 60);
        }

        private static GameOverPopupView.GameOverData RunData(View view)
        {
            return (GameOverPopupView.GameOverData)view.Parameters["IN_GAME_RUN_DATA_KEY"];
        }

        [Fact]
        public void AtNoHealthTheRunOffersABackupWhichRevivesThePlayer()
        {
            RunScene run = StartEndableRun(out GameOverController gameOver, out FlowManager flow);
            SaveManager.Instance.FTUXHasUsedFreeContinue = false;   // the onboarding's free backup is still to come
            Die(run, flow);

            GameOverPopupView.GameOverData data = RunData(flow.CurrentView);
            Assert.True(data.TotalScore > 0);
            Assert.Equal(run.Scene.Score.TotalScore, data.TotalScore);
            Assert.Equal(new[] { CarUtilities.eCars.BUMBLEBEE }, data.PreviouslyKOdCharacters);
            Assert.Equal(new[] { CarUtilities.eCars.CAMARO }, data.AvailableCallForBackupCharacters);

            // The first backup is free: Camaro's panel (the others show characters still locked).
            BackupCharacterPanel backup = flow.CurrentView.GetComponentsInChildren<BackupCharacterPanel>()[0];
            Assert.Equal(CarUtilities.eCars.CAMARO, backup.Character);
            StandIn.Step(60);
            CallFirstBackup(flow);

            Assert.Null(flow.CurrentView);   // back in the run
            Assert.Equal(backup.Character, run.Scene.Car.CurrentCar);
            Assert.Equal(Mathf.RoundToInt(run.Scene.Health.MaxHealth * GameOverDataManager.Instance.Data.ReviveHealRatio), run.Scene.Health.CurrentHealth);
            Assert.True(SaveManager.Instance.FTUXHasUsedFreeContinue);
        }

        [Fact]
        public void WithNoBackupOwnedADefeatBeforeTheFreeBackupGoesOnToTheGameOver()
        {
            RunScene run = StartEndableRun(out GameOverController gameOver, out FlowManager flow, unlockBackup: false);
            SaveManager.Instance.FTUXHasUsedFreeContinue = false;   // the onboarding's free backup is still to come
            Die(run, flow);

            // No second character to call: the free backup's lesson has no panel to point at.
            Assert.True(StandIn.StepUntil(() => flow.CurrentView is GameOverPopupView && !flow.IsBusy, 600));
            Assert.False(SaveManager.Instance.FTUXHasUsedFreeContinue);
        }

        [Fact]
        public void AnAdBackupWithNoAdWatchedRevivesNoOneAndThenCrystalsAreAsked()
        {
            RunScene run = StartEndableRun(out GameOverController gameOver, out FlowManager flow);
            Die(run, flow);
            PlayerFunds.SpendCurrency<HardCurrency>("Test", PlayerFunds.GetAmount<HardCurrency>());
            PlayerFunds.GiveCurrency<HardCurrency>("Test", 3);
            StandIn.Step(40);

            // The free backup is used: the backups are offered for an ad, which no network shows.
            for (int attempt = 0; attempt < 2; attempt++)
            {
                Assert.True(flow.CurrentView.transform.Find("Backup0/m_WatchAdIcon").gameObject.activeSelf);
                CallFirstBackup(flow);
                Assert.IsType<MessageBoxView>(flow.CurrentView);
                Assert.Equal(0f, run.Scene.Health.CurrentHealth);
                flow.TriggerAction("CLOSE");
                Settle(flow);
            }

            // After two failed ads, a backup costs the first continue's crystals (5): 3 are too few.
            Assert.Equal("5", flow.CurrentView.transform.Find("Backup0/m_CurrencyCost").GetComponent<TextMeshPro>().text);
            CallFirstBackup(flow);
            Assert.Equal("STORE_POPUP", flow.CurrentViewNode.Key);
            Assert.Equal(3, PlayerFunds.GetAmount<HardCurrency>());

            PlayerFunds.GiveCurrency<HardCurrency>("Store", 10);
            flow.TriggerAction("CLOSE");
            Settle(flow);
            CallFirstBackup(flow);

            Assert.Equal(8, PlayerFunds.GetAmount<HardCurrency>());
            Assert.Equal(CarUtilities.eCars.CAMARO, run.Scene.Car.CurrentCar);
            Assert.True(run.Scene.Health.CurrentHealth > 0f);
        }

        [Fact]
        public void ADefeatedBossIsSavedAndTheRunGoesToItsCrate()
        {
            RunScene run = StartEndableRun(out GameOverController gameOver, out FlowManager flow);
            var boss = Singleton<BossDataManager>.Instance.GetActiveBoss();
            int loops = Singleton<GameStatistics>.Instance.LoopsCompleted;
            run.Drive(20);   // into the run's first segment

            gameOver.OnBossDefeated();
            Settle(flow);

            Assert.Equal("FREE_CRATE", flow.CurrentViewNode.Key);
            var parameters = flow.CurrentView.Parameters;
            var reward = Assert.Single((List<TelraTia.BBDrift.Crate.CrateConfig.sRewardInfo>)parameters["RewardInfo"]);
            Assert.Equal(run.Scene.Currencies.GetAmount<SoftCurrency>(), reward.SoftCurrencyBonus);
            Assert.Equal(TelraTia.BBDrift.BossProgression.BossData.eBossState.DEFEATED, boss.State);
            Assert.True(SaveManager.Instance.Load("BossSequenceToShow", false));
            Assert.Equal(boss.BossName, SaveManager.Instance.Load("LastDefeatedBoss", string.Empty));
            Assert.Equal(loops + 1, Singleton<GameStatistics>.Instance.LoopsCompleted);
        }

        #endregion

        #region Fuel

        /// <summary>
        /// What a previous session left in the save: the fuel held and the last refuel, some minutes ago.
        /// </summary>
        private static void LeftMinutesAgo(int fuel, double minutesAgo)
        {
            PlayerFunds.GiveCurrency<Fuel>("Test", fuel);
            SaveManager.Instance.Save("LastRefuelTimeStamp", DateTime.Now.AddMinutes(-minutesAgo).ToString(CultureInfo.InvariantCulture));
        }

        [Fact]
        public void AFasterRefuelRefillsHalfAgainAsFast()
        {
            LeftMinutesAgo(0, 20);
            SaveManager.Instance.Save("FasterRefuelStart", DateTime.Now.AddMinutes(-20).ToString(CultureInfo.InvariantCulture));
            SaveManager.Instance.Save("TimerType", FuelRewardObserver.eTimerType.AD_TIMER_BOOST.ToString());

            FuelRewardObserver observer = FuelDataManager.Instance.FuelObserver;
            observer.UpdateFuelReward();

            // 20 minutes at +50% count as 30: three units instead of two.
            Assert.True(observer.IsFasterRefillActive);
            Assert.Equal(1.5f, observer.GetTimerSpeed());
            Assert.Equal(3, PlayerFunds.GetAmount<Fuel>());
        }

        [Fact]
        public void ANavBarCounterCountsToTheWalletUnlessItsDriverTakesItOver()
        {
            PlayerFunds.GiveCurrency<SoftCurrency>("Test", 100);
            var counterObject = new GameObject("Coins");
            counterObject.SetActive(false);
            SoftCurrencyCounter counter = Fill(counterObject.AddComponent<SoftCurrencyCounter>());
            TextMeshPro amount = counterObject.transform.Find("m_AmountText").GetComponent<TextMeshPro>();
            TextMeshPro change = counterObject.transform.Find("m_DeltaText").GetComponent<TextMeshPro>();
            counterObject.SetActive(true);
            Assert.Equal("100", amount.text);

            // The wallet's changes are counted up over a second.
            PlayerFunds.GiveCurrency<SoftCurrency>("Test", 50);
            StandIn.Step(30);
            Assert.Equal("125", amount.text);
            StandIn.Step(31);
            Assert.Equal("150", amount.text);

            // A purchase animation drives it: the spending shows at once, flying in from the button.
            counter.AnimateCounter = false;
            PlayerFunds.SpendCurrency<SoftCurrency>("Test", 30);
            StandIn.Step();
            Assert.Equal("150", amount.text);
            counter.AnimationPosition = new Vector3(0f, -500f, 0f);
            counter.AnimateTo(-30, true, false);
            Assert.Equal("120", amount.text);
            Assert.Equal("-30", change.text);
            Assert.True(change.gameObject.activeSelf);
            StandIn.Step(61);
            Assert.False(change.gameObject.activeSelf);

            // A refresh that was turned off once leaves it, the next one brings it to the wallet.
            counter.ForceAmount(0);
            counter.DisableNextCounterRefresh();
            counter.RefreshCounter();
            Assert.Equal("0", amount.text);
            counter.RefreshCounter();
            Assert.Equal("120", amount.text);

            int bought = 0;
            counter.RegisterToBuyButtonCallback(() => bought++);
            counterObject.transform.Find("m_BuyButton").GetComponent<UIButton>().OnButtonFire();
            Assert.Equal(1, bought);
        }

        [Fact]
        public void TheFuelToastCountsDownToTheNextUnitWhileRunsSpendFuelAndTimeRefillsIt()
        {
            FlowManager flow = StartFlow();
            SpendFirstLaunchFunds();
            LeftMinutesAgo(1, 25);
            var toastObject = new GameObject("FuelTimer");
            toastObject.SetActive(false);
            FuelTimerUI toast = toastObject.AddComponent<FuelTimerUI>();
            TextMeshPro countdown = new GameObject("Countdown").AddComponent<TextMeshPro>();
            SetField(toast, "m_FuelTimerText", countdown);
            toastObject.SetActive(true);

            // 25 minutes away: two units (one per 10 minutes), the third in 5 minutes.
            StandIn.Step();
            Assert.Equal(3, PlayerFunds.GetAmount<Fuel>());
            Assert.Contains(countdown.text, new[] { "05:00", "04:59" });

            ((CharacterSelectView)flow.CurrentView).OnPlayButtonClicked();
            Settle(flow);
            Assert.Equal(2, PlayerFunds.GetAmount<Fuel>());
            Assert.True(toastObject.activeSelf);

            // Two hours later, the game restarts: the tank is full again, and the toast goes.
            SaveManager.Instance.Save("LastRefuelTimeStamp", DateTime.Now.AddHours(-2).ToString(CultureInfo.InvariantCulture));
            RestartSingletons();
            StandIn.Step();
            Assert.Equal(5, PlayerFunds.GetAmount<Fuel>());
            Assert.False(toastObject.activeSelf);
        }

        [Fact]
        public void TheOutOfFuelPopupSellsAFullTankForCrystalsAndSendsToTheStoreWhenShort()
        {
            FlowManager flow = StartFlow();
            SpendFirstLaunchFunds();
            PlayerFunds.GiveCurrency<HardCurrency>("Test", 15);

            ((CharacterSelectView)flow.CurrentView).OnPlayButtonClicked();
            Settle(flow);
            var popup = Assert.IsType<OutOfFuelUpsellPopupView>(flow.CurrentView);
            StandIn.Step();
            popup.transform.Find("m_BuyWithHardCurrencyButton").GetComponent<UIButton>().OnButtonFire();

            Assert.Equal(5, PlayerFunds.GetAmount<HardCurrency>());
            Assert.Equal(5, PlayerFunds.GetAmount<Fuel>());
            // The popup shows the purchase for a second, then closes.
            Assert.True(StandIn.StepUntil(() => flow.CurrentView is CharacterSelectView, 120));

            PlayerFunds.SpendCurrency<Fuel>("Test", 5);
            ((CharacterSelectView)flow.CurrentView).OnPlayButtonClicked();
            Settle(flow);
            StandIn.Step();
            flow.CurrentView.transform.Find("m_BuyWithHardCurrencyButton").GetComponent<UIButton>().OnButtonFire();
            Settle(flow);

            Assert.Equal(5, PlayerFunds.GetAmount<HardCurrency>());
            Assert.Equal(0, PlayerFunds.GetAmount<Fuel>());
            Assert.Equal("STORE_POPUP", flow.CurrentViewNode.Key);
        }

        #endregion
    }
}
