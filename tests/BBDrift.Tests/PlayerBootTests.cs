using System.Collections.Generic;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.ExecutionOrder;
using TelraTia.BBDrift.GameModes;
using TelraTia.BBDrift.GameScene;
using UnityEngine;
using BBDrift.Scenes;
using Xunit;

namespace BBDrift.Tests
{
    /// <summary>The game scene's boot, GameScene, with the scene's objects as the scene holds them.</summary>
    public class PlayerBootTests : GameTest
    {
        public override void Dispose()
        {
            ExecutionOrderParent.IsGameSceneRunning = false;
            StandIn.SetTouches();
            base.Dispose();
        }

        [Fact]
        public void GameSceneSeedsLoadsTheRunThenStartsTheLoopAndTheCarMoves()
        {
            // A player past the onboarding.
            SingletonComponent<TelraTia.BBDrift.FTUX.FTUXManager>.Instance.SkipFTUX();
            var run = RunScene.Boot(s =>
            {
                // The character's projectiles in the resources bundle.
                StandIn.RegisterBundleAsset(PlayerScene.BUNDLE, System.IO.Path.GetFileName(PlayerScene.BULLET), PlayerScene.ProjectilePrefab<ProjectileComponent>(s.PrefabRoot, PlayerScene.BULLET));
                StandIn.RegisterBundleAsset(PlayerScene.BUNDLE, System.IO.Path.GetFileName(PlayerScene.MISSILE), PlayerScene.ProjectilePrefab<MissileComponent>(s.PrefabRoot, PlayerScene.MISSILE));
            }, new[] { PlayerScene.BULLET, PlayerScene.MISSILE });
            PlayerScene scene = run.Scene;
            GameScene gameScene = scene.Root.GetComponentInChildren<GameScene>(true);
            int introsPlayed = 0;
            System.Array.Find(scene.Root.GetComponentsInChildren<UnityEngine.Playables.PlayableDirector>(true), d => d.name == "m_IntroFromLoadingDirector").played += director => introsPlayed++;
            scene.Hold(new Vector2(0.8f, 0.5f), TouchPhase.Began);

            // On waking, the scene's random is seeded from the root; nothing runs before the loading is done.
            scene.Root.SetActive(true);
            Assert.True(TelraTia.SeededRandom.Root.IsInitialized);
            Assert.NotNull(gameScene.Random);
            Assert.False(SingletonComponent<LoadingManager>.Instance.FinishedLoading);
            Assert.False(ExecutionOrderParent.IsGameSceneRunning);
            Assert.Equal(0, introsPlayed);

            Assert.True(StandIn.StepUntil(() => ExecutionOrderParent.IsGameSceneRunning, 10, 0.02f));
            scene.Hold(new Vector2(0.8f, 0.5f), TouchPhase.Stationary);
            Assert.True(SingletonComponent<LoadingManager>.Instance.FinishedLoading);
            Assert.Equal(1, introsPlayed);
            Assert.IsType<GameModeStartingState>(run.Modes.CurrentGameModeState);
            Assert.NotNull(scene.Pool.GetProjectile(PlayerScene.BULLET));

            // The loop runs: the run moves up and the car steers toward the finger.
            float moverY = scene.CameraMover.position.y;
            StandIn.Step(5, 0.02f);
            Assert.True(scene.CameraMover.position.y > moverY);
            Assert.True(scene.Body.velocity.x > 0f);
        }
    }
}
