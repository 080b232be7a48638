using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameScene;

/// <summary>
/// The global pause flag that pausable animations and coroutines poll: the run's pause, as the game scene's
/// PauseController holds it (false while no run is loaded).
/// </summary>
public class PauseManager : Singleton<PauseManager>
{
    public bool IsPaused
    {
        get
        {
            PauseController pauseController = InGameServiceLocator.IsInstanceNull ? null : InGameServiceLocator.Instance.GetService<PauseController>();
            return pauseController != null && pauseController.IsPaused;
        }
    }
}
