/*
 * Single-method contract for a physics update hook, matching IOrderableExecution's
 * OnPhysicsUpdate.
 */
namespace TelraTia.BBDrift.ExecutionOrder
{
    public interface IPhysicsUpdate
    {
        void OnPhysicsUpdate();

    }
}
