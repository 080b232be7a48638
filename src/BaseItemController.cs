using UnityEngine;

/// <summary>
/// Base of the scroll controllers: a subject that tells its observers, with an <see cref="eNotifyState"/>,
/// when a scroll starts, finishes or rests on an item.
/// </summary>
public abstract class BaseItemController : Subject
{
    public enum eNotifyState
    {
        ITEM_SNAPPED,
        SCROLL_STARTED,
        SCROLL_FINISHED
    }
}
