using System.Collections.Generic;
using System.Linq;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.ExecutionOrder;
using UnityEngine;
using Xunit;

namespace BBDrift.Tests
{
    /// <summary>The game-scene loop in a fixed order, manual physics stepping, scene services.</summary>
    public class ExecutionOrderTests : GameTest
    {
        private readonly List<string> m_Log = new List<string>();

        private void OnLog(string text, string stack, LogType type) => m_Log.Add(text);

        public override void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            ExecutionOrderParent.IsGameSceneRunning = false;
            base.Dispose();
        }

        private static T AddChild<T>(GameObject parent, string name) where T : Component
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child.AddComponent<T>();
        }

        [Fact]
        public void BehavioursRunInTheListedOrderOnceTheGameSceneRuns()
        {
            Application.logMessageReceived += OnLog;

            // The game scene, as its saved data holds it: behaviours listed on one controller per function.
            var scene = new GameObject("GameScene");
            scene.SetActive(false);
            var second = new GameObject("second").AddComponent<ExecutionOrderTestBehavior>();
            var first = new GameObject("first").AddComponent<ExecutionOrderTestBehavior>();
            var ordered = new List<MonoBehaviour> { first, second };
            scene.AddComponent<ExecutionOrderParent>();
            var physics = AddChild<PhysicsUpdateController>(scene, "Physics");
            SetField(physics, "m_FunctionType", ExecutionOrderController.eFunctionType.PhysicsUpdate);
            SetField(physics, "m_Behaviors", new List<MonoBehaviour>(ordered));
            foreach (ExecutionOrderController.eFunctionType function in new[] {
                ExecutionOrderController.eFunctionType.Awake, ExecutionOrderController.eFunctionType.Start,
                ExecutionOrderController.eFunctionType.Update, ExecutionOrderController.eFunctionType.LateUpdate,
                ExecutionOrderController.eFunctionType.FixedUpdate, ExecutionOrderController.eFunctionType.LateFixedUpdate })
            {
                var controller = AddChild<ExecutionOrderController>(scene, function.ToString());
                SetField(controller, "m_FunctionType", function);
                var behaviours = new List<MonoBehaviour>(ordered);
                if (function == ExecutionOrderController.eFunctionType.Awake || function == ExecutionOrderController.eFunctionType.Update)
                {
                    behaviours.Add(physics);
                }
                SetField(controller, "m_Behaviors", behaviours);
            }
            var services = scene.AddComponent<InGameServiceLocator>();
            SetField(services, "m_Services", new MonoBehaviour[] { physics });
            scene.SetActive(true);

            StandIn.Step(2, 0.02f);
            Assert.Equal(new[] { "OnAwake : first", "OnAwake : second", "OnStart : first", "OnStart : second" }, m_Log);
            Assert.False(Physics2D.autoSimulation);

            m_Log.Clear();
            ExecutionOrderParent.IsGameSceneRunning = true;
            StandIn.Step(1, 0.02f);

            Assert.Equal(new[]
            {
                "OnFixedUpdate : first", "OnFixedUpdate : second", "OnLateFIXEDUpdate : first", "OnLateFIXEDUpdate : second",
                "OnUpdate : first", "OnUpdate : second", "OnPhysicsUpdate : first", "OnPhysicsUpdate : second",
                "OnLatePhysicsUpdate : first", "OnLatePhysicsUpdate : second", "OnLateUpdate : first", "OnLateUpdate : second"
            }, m_Log);
            Assert.Same(physics, InGameServiceLocator.Instance.GetService<PhysicsUpdateController>());

            // A disabled behaviour is skipped.
            m_Log.Clear();
            second.enabled = false;
            StandIn.Step(1, 0.02f);
            Assert.DoesNotContain(m_Log, line => line.EndsWith(": second"));
        }
    }
}
