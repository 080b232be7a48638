using System.Collections.Generic;
using System.Linq;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.ExecutionOrder;
using TelraTia.BBDrift.FTUX;
using TelraTia.BBDrift.GameEvents;
using TelraTia.BBDrift.GameModes;
using TelraTia.BBDrift.GameModes.Bosses;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.Score;
using BBDrift.Scenes;
using UnityEngine;
using Xunit;

namespace BBDrift.Tests
{
    /// <summary>The onboarding's scripted first runs.</summary>
    public class OnboardingRunTests : GameTest
    {
        public override void Dispose()
        {
            ExecutionOrderParent.IsGameSceneRunning = false;
            StandIn.SetTouches();
            base.Dispose();
        }

        private static string Mode(RunScene run)
        {
            return run.Modes.CurrentGameModeState.m_GameModeStateId;
        }

        /// <summary>The start's run, its finger held on the right lane, for the frames or until the condition holds.</summary>
        private static bool Drive(GameSceneLoader loader, int frames, System.Func<bool> until = null)
        {
            for (int frame = 0; frame < frames && (until == null || !until()); ++frame)
            {
                loader.Drive(0.95f, 0.05f);
            }
            return until == null || until();
        }

        [Fact]
        public void ANewPlayersFirstRunsPlayTheOnboardingsSegmentsAndARestartResumesAtTheStepLeft()
        {
            GameSceneLoader loader = EnemyTests.StartGameScene(out FlowManager flow);
            var laid = new List<string>();
            GameEventDispatcher.AddEventHandler<SegmentSpawnEvent>(spawned => laid.Add(spawned.SegmentObject.name));
            Assert.True(FTUXManager.Instance.IsFirstLoop);

            // The start, then the onboarding: the mortar's segment, then the robot's, then dodging.
            var modes = new List<string>();
            for (int frame = 0; frame < 2000 && Mode(loader.Run) != "DODGING_STATE"; ++frame)
            {
                if (modes.LastOrDefault() != Mode(loader.Run))
                {
                    modes.Add(Mode(loader.Run));
                }
                loader.Drive(0.95f, 0.05f);
            }
            Assert.Equal(new[] { "STARTING_STATE", "FTUX_STATE" }, modes);
            Assert.True(laid.IndexOf("FTUX_MORTAR") >= 0 && laid.IndexOf("FTUX_ROBOT_NAVIGATE") > laid.IndexOf("FTUX_MORTAR"));
            Assert.Equal("MORTAR=True;ROBOT_NAVIGATE=False;", SaveManager.Instance.OnboardingStateStatus);
            Assert.Empty(StandIn.Exceptions);

            // A restart on the same device: the next run's onboarding starts at the robot's step, which its base's end (the
            // robot back into the car, the base destroyed) completes; the car slows down while the banner says so.
            StandIn.Reset(m_DataPath);
            RestartSingletons();
            loader = EnemyTests.StartGameScene(out flow);
            laid = new List<string>();
            GameEventDispatcher.AddEventHandler<SegmentSpawnEvent>(spawned => laid.Add(spawned.SegmentObject.name));
            Assert.True(Drive(loader, 2000, () => Mode(loader.Run) == "FTUX_STATE"));
            Assert.True(Drive(loader, 2000, () => FTUXManager.Instance.HasFinishedSpecialSegments));
            PlayerCar car = loader.Run.Scene.Car;
            float speed = car.VerticalSpeed;
            Assert.Equal(InGameInfoPanel.eAnimationStates.BASE_DESTROYED, loader.Run.Scene.InfoPanel.CurrentState);
            Assert.True(Drive(loader, 400, () => car.VerticalSpeed > speed));
            Assert.DoesNotContain("FTUX_MORTAR", laid);
            Assert.Contains("FTUX_ROBOT_NAVIGATE", laid);
            Assert.Equal("MORTAR=True;ROBOT_NAVIGATE=True;", SaveManager.Instance.OnboardingStateStatus);
            Assert.True(FTUXManager.Instance.HasFinishedSpecialSegments);
            Assert.True(FTUXManager.Instance.IsFirstLoop);
        }

        [Fact]
        public void ADeathInTheFirstLoopReplaysTheRunOnTheNewScenesObjectsWhoseCarDrivesOn()
        {
            // A new player's run from the start, driven into the middle lane's walls: the game over replays the run
            // (GO_TO_GAME_SCENE, additive), the old scene unloaded before the new one's objects wake.
            GameSceneLoader loader = EnemyTests.StartGameScene(out FlowManager flow);
            RunScene first = loader.Run;
            first.Scene.Health.LockInvulnerable = false;
            Assert.True(EnemyTests.DriveUntil(loader, () => loader.Run != first, 2000));
            Assert.True(first.Scene.Car == null && first.Spawner == null);
            Assert.True(StandIn.StepUntil(() => ExecutionOrderParent.IsGameSceneRunning && !flow.IsBusy, 600));
            Assert.True(FTUXManager.Instance.IsFirstLoop);

            // The replayed run plays from its start, and its car drives on in the right lane.
            Assert.Equal("STARTING_STATE", Mode(loader.Run));
            RunScene replay = loader.Run;
            Drive(loader, 200);
            Assert.Same(replay, loader.Run);
            Assert.Equal("FTUX_STATE", Mode(replay));
            Assert.True(replay.Scene.Body.position.y > 100f);
            Assert.Empty(StandIn.Exceptions);
        }

        [Fact]
        public void TheFirstLoopsEndInARunOffersTheOnboardingsMissionsUnderTheKeysTheNextLaunchFindsThemBy()
        {
            // A new player's run from the start; its end closes the first loop (as its game over does), which unlocks
            // the missions: the onboarding's come first.
            EnemyTests.StartGameScene(out FlowManager flow);
            FTUXManager.Instance.CompletedPhase(eFTUXStateId.FIRST_LOOP_STATE);
            StandIn.Step();
            Assert.Equal("MissionUpgradeBlasterFTUX", MissionDataManager.Instance.Missions[0].ConfigData.Key);

            PlayerPrefs.Save();
            StandIn.Reset(m_DataPath);
            RestartSingletons();
            Assert.Equal("MissionUpgradeBlasterFTUX", MissionDataManager.Instance.Missions[0].ConfigData.Key);
        }

        [Fact]
        public void TheFirstLoopsBossIsMegatronsHelicopterWhoseFightEndsAtItsHealthRatioWithMegatronsPanel()
        {
            // A new player's run from the start: the score reached, the onboarding's steps lead on to the boss's mode,
            // whose zone brings Megatron's helicopter in.
            GameSceneLoader loader = EnemyTests.StartGameScene(out FlowManager flow);
            RunScene run = loader.Run;
            Assert.Equal("Megatron", run.Controller.CurrentBoss.BossName);
            Assert.Equal(BossDataManager.Instance.GetBossAtDifficulty(1).Points, run.Controller.BossScoreTarget);
            GameEventDispatcher.DispatchEvent(new ScoreEvent(ScoreController.eScoreType.ENTITY_DESTROY, run.Controller.BossScoreTarget));
            HeliEntity heli = null;
            Assert.True(Drive(loader, 6000, () => (heli = Object.FindObjectOfType<HeliEntity>()) != null));
            Assert.IsType<GameModeMultiTypeBossState>(run.Modes.CurrentGameModeState);
            Assert.Equal(BossDataManager.eBossSubType.MEGATRON_HELI, run.Controller.CurrentBossVisual);
            Assert.Equal(RunScene.MEGATRON_HELI, heli.ID);
            Assert.True(Drive(loader, 400, () => FTUXManager.Instance.HasReachedFTUXMegatronInRun));
            Assert.Equal(FTUXManager.Instance.FTUXBossOverrideHealth, heli.HealthComponent.MaxHealth);

            // Its intro flown, hit above the ratio, it fights on; hit down to it, it turns invulnerable and the player's
            // run ends in Megatron's panel.
            Drive(loader, 120);
            heli.HealthComponent.Hit(heli.HealthComponent.MaxHealth * 0.25f);
            Assert.False(heli.HealthComponent.LockInvulnerable);
            heli.HealthComponent.Hit(heli.HealthComponent.CurrentHealth - heli.HealthComponent.MaxHealth * FTUXManager.Instance.FirstBossMinHealthRatioBeforeForceEnd);
            Assert.True(heli.HealthComponent.LockInvulnerable);
            Assert.True(SaveManager.Instance.FTUXReachedMegatron);
            Drive(loader, 40);
            MegatronDialoguePanel panel = PersistentObjectManager.Instance.MegatronDialoguePanel;
            Assert.True(panel.gameObject.activeSelf);
            Assert.Equal(LocalizationManager.Instance.GetLocalizedString("FTUX_MEGATRON_PHRASE_NO_TIME"), panel.transform.Find("m_DialogueText").GetComponent<TMPro.TextMeshPro>().text);

            // At the panel's end Megatron flies away.
            float height = heli.transform.position.y - run.Scene.Car.transform.position.y;
            Drive(loader, 60);
            Assert.False(panel.gameObject.activeSelf);
            Assert.True(heli.transform.position.y - run.Scene.Car.transform.position.y > height + 3f);

            // The first loop's defeat: no backup to call, so the continue popup goes on to the game over with the run's
            // results, whose home button leads to the character select and the next loop.
            Assert.True(StandIn.StepUntil(() => flow.CurrentViewNode?.Key == "GAME_OVER" && !flow.IsBusy, 1200));
            Assert.False(FTUXManager.Instance.IsFirstLoop);
            Assert.Empty(StandIn.Exceptions);
            flow.CurrentView.transform.Find("m_HomeButton").GetComponent<UIButton>().OnButtonFire();
            Assert.True(StandIn.StepUntil(() => flow.CurrentView is CharacterSelectView && !flow.IsBusy, 600));
        }
    }
}
