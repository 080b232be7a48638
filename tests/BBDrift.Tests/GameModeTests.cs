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
        /// A started run of a player past the onboarding, whose only mode is its start (plus <paramref name="states"/>),
        /// its boss the first one, with the explosion and smoke effects in its pools.
        /// </summary>
        public static RunScene Begin(Action<PlayerScene> extra = null, Action<GameObject> states = null, string[] prefabs = null)
        {
            SingletonComponent<TelraTia.BBDrift.FTUX.FTUXManager>.Instance.SkipFTUX();
            var run = new RunScene(context =>
            {
                RunScene.State<GameModeStartingState>(context, eGameModeStateId.STARTING_STATE);
                if (states != null)
                {
                    states(context);
                }
            }, new string[0], extra: extra, prefabs: prefabs);
            run.Start(1);
            run.Scene.Pool.CreateParticleSystemPool(PlayerScene.EXPLOSION, RunScene.ParticlePrefab(run.Scene.PrefabRoot, "Explosion"), 2);
            run.Scene.Pool.CreateParticleSystemPool("Particles/SmokeTrail", RunScene.ParticlePrefab(run.Scene.PrefabRoot, "SmokeTrail"), 2);
            return run;
        }

        /// <summary>Loads the run's assets, wakes the scene and starts the run as the game scene's boot does.</summary>
        public static void Start(this RunScene run, int seed)
        {
            run.Loading.Load();
            Assert.True(StandIn.StepUntil(() => run.Loading.FinishedLoading, 10));
            run.Scene.Start();
            run.Scene.Context.GoToCar();
            run.Controller.SeedRandom(new Random(seed));
            run.Controller.Initialize();
        }

    }

    /// <summary>Job 4: a run paced by its game modes.</summary>
    public class GameModeTests : GameTest
    {
        public override void Dispose()
        {
            ExecutionOrderParent.IsGameSceneRunning = false;
            base.Dispose();
        }

        /// <summary>
        /// Plays a run of the first boss's level: a short start, then the modes by the config's shares until the
        /// score reaches the boss; returns the modes and biomes in the order the run went through them.
        /// </summary>
        private List<string> PlayRun(int seed)
        {
            StandIn.Reset(m_DataPath);
            RestartSingletons();
            TelraTia.SeededRandom.Root.Initialize(seed);
            SingletonComponent<TelraTia.BBDrift.FTUX.FTUXManager>.Instance.SkipFTUX();
            StandIn.RegisterResource("Configs/GameModeConfig", new TextAsset(
                "{ \"GameModeConfig\": { \"ChaseTargetPercent\": 0.3, \"RobotTargetPercent\": 0.25, \"DodgeCityTargetPercent\": 0.2, \"DodgeDirtTargetPercent\": 0.2 } }"));
            StandIn.RegisterResource("Configs/EnemyConfig", new TextAsset("{ \"ChaseStateMaxSecondsPerBossLevel\": { \"1\": 2 } }"));

            var segments = new List<string>();
            foreach (eBiomeId biome in new[] { eBiomeId.CITY, eBiomeId.DIRT })
            {
                RunScene.Segment("Start" + biome, eGameModeStateId.STARTING_STATE, biome, 2);
                RunScene.Segment("Dodge" + biome, eGameModeStateId.DODGING_STATE, biome, 2);
                segments.Add("Segments/Start" + biome);
                segments.Add("Segments/Dodge" + biome);
            }
            RunScene.Segment("Chase", eGameModeStateId.CHASE_STATE, eBiomeId.DIRT, 2);
            RunScene.Segment("Robot", eGameModeStateId.ROBOT_STATE, eBiomeId.BASE, 2);
            RunScene.Segment("Chopper", eGameModeStateId.HELICOPTER_STATE, eBiomeId.DIRT, 2);
            segments.Add("Segments/Chase");
            segments.Add("Segments/Robot");

            var run = new RunScene(context =>
            {
                PlayerScene.SetField(RunScene.State<GameModeStartingState>(context, eGameModeStateId.STARTING_STATE), "m_LengthInUnits", 2);
                PlayerScene.SetField(RunScene.State<GameModeDodgingState>(context, eGameModeStateId.DODGING_STATE), "m_LengthInUnits", 4);
                RunScene.State<GameModeChaseState>(context, eGameModeStateId.CHASE_STATE);
                PlayerScene.SetField(RunScene.State<GameModeRobotState>(context, eGameModeStateId.ROBOT_STATE), "m_LengthInUnits", 4);
                RunScene.State<GameModeHelicopterState>(context, eGameModeStateId.HELICOPTER_STATE);
            }, segments, new[] { "Segments/Chopper" });
            run.Start(seed);

            var modes = new List<string>();
            for (int frame = 0; frame < 2000 && modes.LastOrDefault() != "HELICOPTER_STATE DIRT"; ++frame)
            {
                GameModeState state = run.Modes.CurrentGameModeState;
                string mode = state.m_GameModeStateId + " " + state.CurrentBiome;
                if (modes.LastOrDefault() != mode)
                {
                    modes.Add(mode);
                    // The sixth mode's actions reach the boss's score.
                    if (modes.Count == 6)
                    {
                        GameEventDispatcher.DispatchEvent(new ScoreEvent(ScoreController.eScoreType.ENTITY_DESTROY, 10000f));
                    }
                }
                run.Drive(1);
            }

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
            var dodging = RunScene.State<GameModeDodgingState>(contextObject, eGameModeStateId.DODGING_STATE);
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
            List<string> modes = PlayRun(3);

            // The start and both dodging biomes, then each time the mode furthest below its share of the run (chase
            // 30 %, robot 25 %, dirt before city) until the score reaches the boss, which comes next. The chase ends
            // after its time for the boss level, the others after their length.
            Assert.Equal(new[]
            {
                "STARTING_STATE DIRT", "DODGING_STATE DIRT", "DODGING_STATE CITY", "CHASE_STATE DIRT", "ROBOT_STATE BASE",
                "DODGING_STATE DIRT", "HELICOPTER_STATE DIRT",
            }, modes);
            Assert.Equal(modes, PlayRun(3));
        }
    }
}
