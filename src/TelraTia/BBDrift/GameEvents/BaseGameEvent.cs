namespace TelraTia.BBDrift.GameEvents
{
    /// <summary>
    /// An event that carries only its key.
    /// </summary>
    public class BaseGameEvent : IGameEvent
    {
        public string Key { get; set; }
    }
}
