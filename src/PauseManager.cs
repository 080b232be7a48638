/// <summary>
/// The global pause flag that pausable animations and coroutines poll.
/// </summary>
public class PauseManager : Singleton<PauseManager>
{
    public bool IsPaused { get; set; }
}
