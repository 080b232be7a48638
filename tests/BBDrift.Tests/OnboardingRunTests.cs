using System.Collections.Generic;
using System.Linq;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.ExecutionOrder;
using TelraTia.BBDrift.FTUX;
using TelraTia.BBDrift.GameEvents;
using TelraTia.BBDrift.GameModes;
using TelraTia.BBDrift.Score;
using BBDrift.Scenes;
using UnityEngine;
using Xunit;

namespace BBDrift.Tests
{
    /// <summary>Job 32: the onboarding's scripted first runs.</summary>
    public class OnboardingRunTests : GameTest
    {
        public override void Dispose()
        {
            ExecutionOrderParent.IsGameSceneRunning = false;
            StandIn.SetTouches();
            base.Dispose();
        }

        /// <summary>
        /// A new player's run as the game scene holds it: its start, the onboarding's state with a special segment for
        /// each of its steps, and the dodging after it; Megatron's panel in the resources bundle. Returns the names of
        /// the segments it lays.
        /// </summary>
        private static RunScene FirstRun(List<string> laid)
        {
            Prefabs.RegisterMegatronPanel();
            RunScene.Segment("Start", eGameModeStateId.STARTING_STATE, eBiomeId.CITY, 2);
            RunScene.Segment("Dodge", eGameModeStateId.DODGING_STATE, eBiomeId.CITY, 2);
            var steps = new List<GameModeFTUXState.sOnboardingSegments>
            {
                Step(eFTUXOnboardingStateId.MORTAR, eBiomeId.DIRT, "FTUX_Mortar"),
                Step(eFTUXOnboardingStateId.ROBOT_NAVIGATE, eBiomeId.BASE, "FTUX_RobotNavigate"),
            };
            var run = new RunScene(context =>
            {
                PlayerScene.SetField(RunScene.State<GameModeStartingState>(context, eGameModeStateId.STARTING_STATE), "m_LengthInUnits", 2);
                PlayerScene.SetField(RunScene.State<GameModeFTUXState>(context, eGameModeStateId.FTUX_STATE), "m_OnboardingSegments", steps);
                PlayerScene.SetField(RunScene.State<GameModeDodgingState>(context, eGameModeStateId.DODGING_STATE), "m_LengthInUnits", 4);
            }, new[] { "Segments/Start", "Segments/Dodge" });
            GameEventDispatcher.AddEventHandler<SegmentSpawnEvent>(spawned => laid.Add(spawned.SegmentObject.name));
            run.Start(1);
            return run;
        }

        private static GameModeFTUXState.sOnboardingSegments Step(eFTUXOnboardingStateId step, eBiomeId biome, string segment)
        {
            return new GameModeFTUXState.sOnboardingSegments
            {
                State = step.Value,
                Biome = biome,
                m_SpecialSegments = new List<Segment> { RunScene.Segment(segment, eGameModeStateId.FTUX_STATE, biome, 2) },
            };
        }

        private static string Mode(RunScene run)
        {
            return run.Modes.CurrentGameModeState.m_GameModeStateId;
        }

        [Fact]
        public void ANewPlayersFirstRunsPlayTheOnboardingsSegmentsAndARestartResumesAtTheStepLeft()
        {
            var laid = new List<string>();
            RunScene run = FirstRun(laid);
            Assert.True(FTUXManager.Instance.IsFirstLoop);
            Assert.Equal("STARTING_STATE", Mode(run));

            // The start, then the onboarding: the mortar's segment, the robot's until the mortar's is passed, then dodging.
            var modes = new List<string>();
            for (int frame = 0; frame < 400 && Mode(run) != "DODGING_STATE"; ++frame)
            {
                if (modes.LastOrDefault() != Mode(run))
                {
                    modes.Add(Mode(run));
                }
                run.Drive(1);
            }
            Assert.Equal(new[] { "STARTING_STATE", "FTUX_STATE" }, modes);
            Assert.Equal("FTUX_Mortar", laid.SkipWhile(name => name == "Start").First());
            Assert.Contains("FTUX_RobotNavigate", laid);
            Assert.Equal("MORTAR=True;ROBOT_NAVIGATE=False;", SaveManager.Instance.OnboardingStateStatus);
            Assert.Empty(StandIn.Exceptions);

            // A restart on the same device: the next run's onboarding starts at the robot's step; a base destroyed ends it.
            StandIn.Reset(m_DataPath);
            RestartSingletons();
            laid = new List<string>();
            run = FirstRun(laid);
            Assert.True(FTUXManager.Instance.IsFirstLoop);
            for (int frame = 0; frame < 200 && Mode(run) != "FTUX_STATE"; ++frame)
            {
                run.Drive(1);
            }
            Assert.Equal("FTUX_STATE", Mode(run));
            GameEventDispatcher.DispatchEvent(new ScoreEvent(ScoreController.eScoreType.BASE_DESTROY));
            for (int frame = 0; frame < 400 && Mode(run) != "DODGING_STATE"; ++frame)
            {
                run.Drive(1);
            }
            Assert.Equal("DODGING_STATE", Mode(run));
            Assert.DoesNotContain("FTUX_Mortar", laid);
            Assert.Equal("FTUX_RobotNavigate", laid.SkipWhile(name => name == "Start").First());
            Assert.Equal("MORTAR=True;ROBOT_NAVIGATE=True;", SaveManager.Instance.OnboardingStateStatus);
            Assert.True(FTUXManager.Instance.HasFinishedSpecialSegments);
        }
    }
}
