using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A screen or popup of the menus. <see cref="OnViewLoaded"/> keeps the parameters it was loaded with and opens the
/// view: <see cref="OnViewOpened"/> follows on the next frame, once the loading code has set the view up.
/// <see cref="CloseView"/> runs the closing sequence, at the end of which the view is closed (<see cref="OnViewClosed"/>)
/// and removed, as the unloading of its scene would. The open views stack up: a view that opens takes the focus from
/// the one below it (<see cref="OnFocusLost"/>), which gets it back when the view on top closes (<see cref="OnFocusGain"/>).
/// </summary>
public class View : MonoBehaviour, IObserver
{
    #region Variables

    private static readonly List<View> m_OpenViews = new List<View>();

    [SerializeField]
    private string m_Key;

    protected Dictionary<string, object> m_Parameters;

    #endregion

    #region Properties

    /// <summary>
    /// The name of the view in the flow.
    /// </summary>
    public string Key
    {
        get { return m_Key; }
        set { m_Key = value; }
    }

    /// <summary>
    /// The parameters the view was loaded with.
    /// </summary>
    public Dictionary<string, object> Parameters
    {
        get { return m_Parameters; }
    }

    /// <summary>
    /// The open view on top of the others, the one that has the focus.
    /// </summary>
    private static View TopView
    {
        get { return m_OpenViews.Count > 0 ? m_OpenViews[m_OpenViews.Count - 1] : null; }
    }

    #endregion

    #region Unity Methods

    protected virtual void Awake()
    {
    }

    protected virtual void Start()
    {
    }

    protected virtual void OnDestroy()
    {
        m_OpenViews.Remove(this);
    }

    #endregion

    #region View Life

    /// <summary>
    /// Called once the view is loaded: keeps the parameters and opens the view on top of the open ones.
    /// </summary>
    public virtual void OnViewLoaded(Dictionary<string, object> parameters)
    {
        m_Parameters = parameters;

        // The view hears its scrollers (the events screen gives the tiers' crates once its scroll is over).
        foreach (BaseItemController scroller in GetComponentsInChildren<BaseItemController>(true))
        {
            scroller.RegisterObserver(this);
        }

        View below = TopView;
        m_OpenViews.Add(this);
        if (below != null)
        {
            below.OnFocusLost();
        }

        StartCoroutine(OpenOnNextFrame());
    }

    /// <summary>
    /// Asks the view to close. The parameters are those the flow goes on with.
    /// </summary>
    public virtual void CloseView(Dictionary<string, object> parameters)
    {
        StartClosingSequence();
    }

    /// <summary>
    /// Ends the view: views with an outro play it first and call this base once it is done.
    /// </summary>
    protected virtual void StartClosingSequence()
    {
        bool hadFocus = TopView == this;
        m_OpenViews.Remove(this);

        OnViewClosed();

        if (hadFocus && TopView != null)
        {
            TopView.OnFocusGain();
        }

        Destroy(gameObject);
    }

    protected virtual void OnViewOpened()
    {
    }

    protected virtual void OnViewClosed()
    {
    }

    protected virtual void OnFocusLost()
    {
    }

    protected virtual void OnFocusGain()
    {
    }

    public virtual void OnNotify(ISubject subject, object args)
    {
    }

    private IEnumerator OpenOnNextFrame()
    {
        yield return null;
        OnViewOpened();
    }

    #endregion
}
