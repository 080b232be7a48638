/*
 * Contract for an event identified by a settable string Key.
 */
namespace TelraTia.BBDrift.GameEvents
{
    public interface IGameEvent
    {
        string Key { get; set; }
    }
}
