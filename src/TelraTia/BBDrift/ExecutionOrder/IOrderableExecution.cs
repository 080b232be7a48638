/*
 * Contract exposing an enabled flag, a name, start and awake hooks, and three update phases each
 * paired with a late counterpart.
 */
namespace TelraTia.BBDrift.ExecutionOrder
{
    public interface IOrderableExecution
    {
        bool IsEnabled { get; }
        string Name { get; }
        void OnStart();
        void OnAwake();
        void OnUpdate();
        void OnLateUpdate();
        void OnFixedUpdate();
        void OnLateFixedUpdate();
        void OnPhysicsUpdate();
        void OnLatePhysicsUpdate();
    }
}
