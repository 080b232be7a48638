/// <summary>
/// Observer side of the observer pattern, receiving the notifying subject and an argument.
/// </summary>
public interface IObserver
{
    void OnNotify(ISubject aSubject, object aArgs);
}
