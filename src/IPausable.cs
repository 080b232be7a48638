/// <summary>
/// Implemented by objects that must react to pausing and resuming.
/// </summary>
public interface IPausable 
{
    void OnPause();
    void OnResume();
}
