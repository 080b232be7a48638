using System.Collections.Generic;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.ExecutionOrder;
using TelraTia.BBDrift.GameScene;
using UnityEngine;
using Xunit;

namespace BBDrift.Tests
{
    /// <summary>Issue 6: the game scene's boot, GameScene, with the scene's objects as the scene holds them.</summary>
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
            GameScene gameScene = null;
            UnityEngine.Playables.PlayableDirector introFromLoading = null;
            int introsPlayed = 0;
            var scene = new PlayerScene(s =>
            {
                // The run's assets in the resources bundle: the character's projectiles and the bosses' prefabs.
                foreach (string path in new[] { PlayerScene.BULLET, PlayerScene.MISSILE })
                {
                    GameObject prefab = path == PlayerScene.BULLET
                        ? PlayerScene.ProjectilePrefab<ProjectileComponent>(s.PrefabRoot, path)
                        : PlayerScene.ProjectilePrefab<MissileComponent>(s.PrefabRoot, path);
                    StandIn.RegisterBundleAsset(PlayerScene.BUNDLE, System.IO.Path.GetFileName(path), prefab);
                }
                LoadingList list = ScriptableObject.CreateInstance<LoadingList>();
                JsonUtility.FromJsonOverwrite(Resources.Load<TextAsset>("ScriptableObjects/LoadingList").text, list);
                foreach (LoadingList.BossAsset boss in list.bosses)
                {
                    StandIn.RegisterBundleAsset(PlayerScene.BUNDLE, System.IO.Path.GetFileName(boss.Path), new GameObject(boss.Path));
                }
                list.prefabs.AddRange(new[] { PlayerScene.BULLET, PlayerScene.MISSILE });

                LoadingManager loading = PlayerScene.Add<LoadingManager>(s.Root, "LoadingManager");
                PlayerScene.SetField(loading, "m_LoadingList", list);
                loading.PriorityList = new List<LoadingManager.eAssetType> { LoadingManager.eAssetType.Segment, LoadingManager.eAssetType.GameObject };
                PlayerScene.SetField(PlayerScene.Add<ObjectPoolFiller>(s.Root, "ObjectPoolFiller"), "m_Pools", s.Pool);
                // The pause menu stays hidden until a pause; it holds the intro shown when the loading ends.
                PauseController pause = PlayerScene.Add<PauseController>(s.Root, "PauseController");
                PauseMenu pauseMenu = PlayerScene.Add<PauseMenu>(pause.gameObject, "PauseMenu");
                pauseMenu.gameObject.SetActive(false);
                introFromLoading = PlayerScene.Add<UnityEngine.Playables.PlayableDirector>(pause.gameObject, "IntroFromLoading");
                introFromLoading.playOnAwake = false;
                introFromLoading.playableAsset = PlayerScene.Timeline(2f);
                introFromLoading.played += director => introsPlayed++;
                PlayerScene.SetField(pauseMenu, "m_IntroFromLoadingDirector", introFromLoading);
                PlayerScene.SetField(pauseMenu, "m_AlphaPulses", new TelraTia.BBDrift.Utilities.Animations.PulseAlpha[0]);
                PlayerScene.SetField(pauseMenu, "m_EnergyBalls", new TelraTia.BBDrift.MenuFrame[0]);
                PlayerScene.SetField(pause, "m_PauseMenu", pauseMenu);
                s.AddService(pause, false);
                gameScene = PlayerScene.Add<GameScene>(s.Root, "GameScene");
            });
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
            Assert.NotNull(scene.Pool.GetProjectile(PlayerScene.BULLET));

            // The loop runs: the run moves up and the car steers toward the finger.
            float moverY = scene.CameraMover.position.y;
            StandIn.Step(5, 0.02f);
            Assert.True(scene.CameraMover.position.y > moverY);
            Assert.True(scene.Body.velocity.x > 0f);
        }
    }
}
