/*
 * Logs each IOrderableExecution callback with the GameObject's name, tagged with the type name, so
 * the call order the controllers produce shows up in the log as it happens.
 */
namespace TelraTia.BBDrift.ExecutionOrder
{
    using UnityEngine;

    public class ExecutionOrderTestBehavior : MonoBehaviour, IOrderableExecution
    {
        /// <summary>
        /// Mirrors the component's enabled flag. Disabling it stops the per-frame callbacks, while
        /// OnAwake and OnStart are still called.
        /// </summary>
        public bool IsEnabled { get { return this.enabled; } }
        public string Name { get { return this.name; } }

        public void OnAwake()
        {
            Debudge.Log(GetType().Name, "OnAwake : " + this.gameObject.name);
        }

        public void OnStart()
        {
            Debudge.Log(GetType().Name, "OnStart : " + this.gameObject.name);
        }

        public void OnFixedUpdate()
        {
            Debudge.Log(GetType().Name, "OnFixedUpdate : " + this.gameObject.name);
        }

        public void OnUpdate()
        {
            Debudge.Log(GetType().Name, "OnUpdate : " + this.gameObject.name);
        }

        public void OnLateUpdate()
        {
            Debudge.Log(GetType().Name, "OnLateUpdate : " + this.gameObject.name);
        }

        public void OnLateFixedUpdate()
        {
            Debudge.Log(GetType().Name, "OnLateFIXEDUpdate : " + this.gameObject.name);
        }

        public void OnPhysicsUpdate()
        {
            Debudge.Log(GetType().Name, "OnPhysicsUpdate : " + this.gameObject.name);
        }

        public void OnLatePhysicsUpdate()
        {
            Debudge.Log(GetType().Name, "OnLatePhysicsUpdate : " + this.gameObject.name);
        }
    }
}
