/// <summary>
/// Subject side of the observer pattern, which registers observers and notifies them.
/// </summary>
public interface ISubject
{
    void RegisterObserver(IObserver aObserver);
    void UnregisterObserver(IObserver aObserver);
    
    void NotifyObservers(object args = null);
}
