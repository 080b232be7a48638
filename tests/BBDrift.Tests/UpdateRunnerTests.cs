using UnityEngine;
using Xunit;

namespace BBDrift.Tests
{
    /// <summary>The game-scene loop's engine part: the update runner made before the first scene.</summary>
    public class UpdateRunnerTests : GameTest
    {
        [Fact]
        public void RunnerIsCreatedBeforeTheSceneAndCallsItsCallbacksEveryFrame()
        {
            StandIn.RunInitializeOnLoadMethods(typeof(UpdateRunner).Assembly, RuntimeInitializeLoadType.BeforeSceneLoad);
            int updates = 0, lateUpdates = 0;
            UpdateRunner.UpdateDelegate onUpdate = () => updates++;
            UpdateRunner.UpdateDelegate onLate = () => lateUpdates++;
            UpdateRunner.UpdateCallback += onUpdate;
            UpdateRunner.LateUpdateCallback += onLate;
            try
            {
                StandIn.Step(5);
                Assert.NotNull(Object.FindObjectOfType<UpdateRunner>());
                Assert.Equal(5, updates);
                Assert.Equal(5, lateUpdates);
            }
            finally
            {
                UpdateRunner.UpdateCallback -= onUpdate;
                UpdateRunner.LateUpdateCallback -= onLate;
            }
        }
    }
}
