using System;
using System.Collections.Generic;
using System.Linq;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.ExecutionOrder;
using TelraTia.BBDrift.GameEvents;
using TelraTia.BBDrift.GameModes;
using TelraTia.BBDrift.GameModes.Bosses;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.Score;
using TelraTia.BBDrift.TextUtilities;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using BBDrift.Scenes;
using Xunit;
using Random = TelraTia.SeededRandom.Random;

namespace BBDrift.Tests
{
    /// <summary>The tests' own runs: started by hand with a seed, without the game scene's boot.</summary>
    internal static class RunSceneTesting
    {
        /// <summary>
        /// A started run of a player past the onboarding, with the game scene's modes (plus <paramref name="states"/>)
        /// but none of its segments, the segments' entity prefabs in the bundle for the test to lay, its boss the first
        /// one, with the explosion and smoke effects in its pools.
        /// </summary>
        public static RunScene Begin(Action<PlayerScene> extra = null, Action<GameObject> states = null, string[] prefabs = null)
        {
            SingletonComponent<TelraTia.BBDrift.FTUX.FTUXManager>.Instance.SkipFTUX();
            // The game scene's boot seeds the root random before anything wakes.
            TelraTia.SeededRandom.Root.Initialize(1);
            GameContent.EntityPrefabs();
            var run = new RunScene(context =>
            {
                GameContent.Modes(context);
                if (states != null)
                {
                    states(context);
                }
            }, new string[0], extra: scene =>
            {
                GameContent.ModeObjects(scene);
                if (extra != null)
                {
                    extra(scene);
                }
            }, prefabs: GameContent.ModePrefabs().Concat(prefabs ?? new string[0]).ToArray());
            run.Start(1);
            run.FillPoolsOnceLoaded();
            run.Scene.Pool.CreateParticleSystemPool(PlayerScene.EXPLOSION, RunScene.ParticlePrefab(run.Scene.PrefabRoot, "Explosion"), 2);
            run.Scene.Pool.CreateParticleSystemPool("Particles/SmokeTrail", RunScene.ParticlePrefab(run.Scene.PrefabRoot, "SmokeTrail"), 2);
            return run;
        }

        /// <summary>The scene's pool filler, which fills the pools with what the loading loaded (at once, if it is done).</summary>
        public static void FillPoolsOnceLoaded(this RunScene run)
        {
            var filler = new GameObject("ObjectPoolFiller");
            filler.SetActive(false);
            filler.transform.SetParent(run.Scene.Root.transform);
            PlayerScene.SetField(filler.AddComponent<ObjectPoolFiller>(), "m_Pools", run.Scene.Pool);
            filler.SetActive(true);
        }

        /// <summary>Loads the run's assets, wakes the scene and starts the run as the game scene's boot does.</summary>
        public static void Start(this RunScene run, int seed)
        {
            run.Loading.Load();
            Assert.True(StandIn.StepUntil(() => run.Loading.FinishedLoading, 100));
            run.Scene.Start();
            run.Scene.Context.GoToCar();
            run.Controller.SeedRandom(new Random(seed));
            run.Controller.Initialize();
        }

    }

    /// <summary>A run paced by its game modes.</summary>
    public class GameModeTests : GameTest
    {
        public override void Dispose()
        {
            ExecutionOrderParent.IsGameSceneRunning = false;
            base.Dispose();
        }

        /// <summary>
        /// Plays a run of the game scene as the start loads it, the finger in the right lane, with a short chase and short
        /// modes: the modes by the config's shares until the score reaches the boss; returns the modes and biomes in the
        /// order the run went through them, the boss's mode last once the controller asks for it.
        /// </summary>
        private List<string> PlayRun()
        {
            StandIn.Reset(m_DataPath);
            RestartSingletons();
            SingletonComponent<TelraTia.BBDrift.FTUX.FTUXManager>.Instance.SkipFTUX();
            StandIn.RegisterResource("Configs/EnemyConfig", new TextAsset("{ \"ChaseStateMaxSecondsPerBossLevel\": { \"1\": 2 } }"));
            RunScene run = GameContent.Build();
            foreach (GameModeDistanceState distance in run.Scene.Root.GetComponentsInChildren<GameModeDistanceState>(true))
            {
                SetField(distance, "m_LengthInUnits", 2);
            }
            run.Scene.Root.SetActive(true);
            Assert.True(StandIn.StepUntil(() => ExecutionOrderParent.IsGameSceneRunning, 100));

            var modes = new List<string>();
            GameModeState state = null;
            for (int frame = 0; frame < 3000 && !(run.Controller.BossScoreReached && (state == null || eGameModeStateId.IsBoss(state.m_GameModeStateId))); ++frame)
            {
                run.Drive(1, 0.05f, 0.8f);
                state = run.Modes.CurrentGameModeState;
                string mode = state == null ? null : state.m_GameModeStateId + " " + state.CurrentBiome;
                if (mode != null && modes.LastOrDefault() != mode)
                {
                    modes.Add(mode);
                    // The sixth mode's actions reach the boss's score.
                    if (modes.Count == 6)
                    {
                        GameEventDispatcher.DispatchEvent(new ScoreEvent(ScoreController.eScoreType.ENTITY_DESTROY, 10000f));
                    }
                }
            }

            // Once the score is reached, the next mode is the boss's (his helicopter's, in the dirt), when the scene holds it.
            Assert.Same(run.Modes.GetState(eGameModeStateId.HELICOPTER_STATE), state);
            Assert.Equal(eBiomeId.DIRT, run.Modes.CurrentBiome);
            Assert.Equal(15000, run.Controller.BossScoreTarget);
            Assert.Equal(modes[0].Split(' ')[1], SaveManager.Instance.PreviousStartBiome);
            return modes;
        }

        [Fact]
        public void DistanceModeSkipsTheStepsItHasNoSegmentsForAndCompletesAfterItsLength()
        {
            var sceneObject = new GameObject("GameScene");
            sceneObject.SetActive(false);
            var player = new GameObject("Player");
            player.SetActive(false);
            var contextObject = new GameObject("GameModes");
            contextObject.transform.SetParent(sceneObject.transform);
            var modes = contextObject.AddComponent<GameModeContext>();
            GameContent.Modes(contextObject);
            var dodging = contextObject.GetComponentInChildren<GameModeDodgingState>(true);
            SetField(dodging, "m_LengthInUnits", 4);
            SetField(sceneObject.AddComponent<InGameServiceLocator>(), "m_Services", new MonoBehaviour[] { modes, player.AddComponent<PlayerCar>() });
            sceneObject.SetActive(true);
            var completed = new List<string>();
            modes.StateComplete += (mode, biome) => completed.Add(mode.Value + " " + biome);

            // From the city into the dirt with no transition or entry segment, its main part starts at once, for
            // the length the config gives it (2 units) rather than its own (4).
            modes.SetCurrentState(eGameModeStateId.DODGING_STATE, eBiomeId.CITY, eBiomeId.DIRT, 2);
            StandIn.Step();
            Assert.Equal(GameModeState.eTransitionState.MAIN, dodging.TransitionState);
            Assert.Equal(2f, dodging.RemainingDistanceInUnits);

            modes.OnSegmentSpawned(1, null);
            StandIn.Step(2);
            Assert.Equal(1f, dodging.RemainingDistanceInUnits);
            Assert.Empty(completed);

            // Its last unit laid, it has no bonus or exit segments either: it completes in the dirt.
            modes.OnSegmentSpawned(1, null);
            StandIn.Step(2);
            Assert.Equal(new[] { "DODGING_STATE DIRT" }, completed);
        }

        [Fact]
        public void RunGoesFromTheStartThroughTheModesByTheirSharesToTheBossOnceTheScoreIsReached()
        {
            List<string> modes = PlayRun();

            // The start and both dodging biomes, then each time the mode furthest below its share of the run (a quarter
            // each: chase, robot, dodging in the dirt, in the city) until the score reaches the boss, which comes next.
            // The chase ends after its time for the boss level, the others after their length.
            Assert.Equal(new[]
            {
                "STARTING_STATE DIRT", "DODGING_STATE DIRT", "DODGING_STATE CITY", "CHASE_STATE DIRT", "ROBOT_STATE BASE", "DODGING_STATE DIRT",
            }, modes.Where(mode => !eGameModeStateId.IsBoss(mode.Split(' ')[0])));
            Assert.Equal(modes, PlayRun());
        }
    }
}
