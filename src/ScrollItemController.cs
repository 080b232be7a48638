using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Drag and snap scrolling over a <see cref="ScrollData"/>. The items are laid out one <see cref="FixedPadding"/>
/// apart along the scroll axis (left to right, or top to bottom), and the item in focus sits on this object's
/// position. A drag (from a <see cref="ScrollTouchController"/>) moves them, the release lets them glide and
/// slow down, and they then snap to the nearest item. Observers get <see cref="BaseItemController.eNotifyState"/>
/// values and, on each touch phase, the ScrollTouchController itself.
/// </summary>
public class ScrollItemController : BaseItemController
{
    public enum eScrollAxis
    {
        HORIZONTAL,
        VERTICAL
    }

    private enum eScrollState
    {
        IDLE,
        DRAGGING,
        GLIDING,
        SCROLLING_TO
    }

    #region Fields

    [SerializeField]
    private ScrollData m_ScrollData;

    [SerializeField]
    private eScrollAxis m_Axis = eScrollAxis.HORIZONTAL;

    /// <summary>
    /// Distance between two items along the axis.
    /// </summary>
    [SerializeField]
    private float m_FixedPadding;

    /// <summary>
    /// Speed of the snap to the nearest item, in units per second.
    /// </summary>
    [SerializeField]
    private float m_SnapSpeed = 2000f;

    [SerializeField]
    private ScrollBehaviour m_ScrollBehaviour = new ScrollBehaviour();

    protected List<GameObject> m_ItemContainers = new List<GameObject>();

    private bool m_IsInitialized;
    private eScrollState m_State = eScrollState.IDLE;
    private bool m_HasDragMoved;

    /// <summary>
    /// How far the content has scrolled: the focus is on item i at i * FixedPadding.
    /// </summary>
    private float m_Position;
    private float m_TargetPosition;
    private float m_ScrollSpeed;
    private bool m_NotifyFinished;

    #endregion

    #region Properties

    public ScrollData ScrollData
    {
        get { return m_ScrollData; }
        set
        {
            m_ScrollData = value;
            Initialize(true);
        }
    }

    /// <summary>
    /// The index of the item nearest to the focus.
    /// </summary>
    public int CurrentDataItemIndex
    {
        get
        {
            if (m_ItemContainers.Count == 0 || m_FixedPadding <= 0f)
            {
                return 0;
            }
            return Mathf.Clamp(Mathf.RoundToInt(m_Position / m_FixedPadding), 0, m_ItemContainers.Count - 1);
        }
    }

    /// <summary>
    /// Whether the content moves: dragged, gliding or scrolling to an item.
    /// </summary>
    public bool IsScrolling
    {
        get { return m_State == eScrollState.GLIDING || m_State == eScrollState.SCROLLING_TO || (m_State == eScrollState.DRAGGING && m_HasDragMoved); }
    }

    public ScrollBehaviour ScrollBehaviour
    {
        get { return m_ScrollBehaviour; }
    }

    public float FixedPadding
    {
        get { return m_FixedPadding; }
        set
        {
            m_FixedPadding = value;
            LayoutItems();
        }
    }

    /// <summary>
    /// The objects laid out for the items of the ScrollData, in its order.
    /// </summary>
    public List<GameObject> ItemContainers
    {
        get
        {
            Initialize();
            return m_ItemContainers;
        }
    }

    private float MaxPosition
    {
        get { return Mathf.Max(0, m_ItemContainers.Count - 1) * m_FixedPadding; }
    }

    #endregion

    #region MonoBehaviour

    protected virtual void Start()
    {
        Initialize();
    }

    protected virtual void Update()
    {
        float deltaTime = Time.unscaledDeltaTime;

        if (m_State == eScrollState.GLIDING)
        {
            m_Position += m_ScrollBehaviour.Glide(deltaTime);
            if (!m_ScrollBehaviour.IsGliding || m_Position < 0f || m_Position > MaxPosition)
            {
                ScrollToNearest();
            }
        }
        else if (m_State == eScrollState.SCROLLING_TO)
        {
            m_Position = Mathf.MoveTowards(m_Position, m_TargetPosition, m_ScrollSpeed * deltaTime);
            if (Mathf.Approximately(m_Position, m_TargetPosition))
            {
                Arrive();
            }
        }

        LayoutItems();
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Scrolls at the given speed (units per second) until the item at the index is in focus.
    /// notifyStart: tell SCROLL_STARTED now; notifyFinish: tell SCROLL_FINISHED after ITEM_SNAPPED on arrival.
    /// </summary>
    public void ScrollTo(float speed, int index, bool notifyStart = true, bool notifyFinish = true)
    {
        Initialize();
        if (m_ItemContainers.Count == 0)
        {
            return;
        }

        m_TargetPosition = Mathf.Clamp(index, 0, m_ItemContainers.Count - 1) * m_FixedPadding;
        m_ScrollSpeed = speed;
        m_NotifyFinished = notifyFinish;
        m_ScrollBehaviour.Stop();
        m_State = eScrollState.SCROLLING_TO;

        if (notifyStart)
        {
            NotifyObservers(eNotifyState.SCROLL_STARTED);
        }
    }

    /// <summary>
    /// Scrolls to the item whose object has the given name.
    /// </summary>
    public void ScrollTo(float speed, string itemName, bool notifyStart, bool notifyFinish)
    {
        Initialize();
        int index = m_ItemContainers.FindIndex(container => container != null && container.name == itemName);
        if (index >= 0)
        {
            ScrollTo(speed, index, notifyStart, notifyFinish);
        }
    }

    /// <summary>
    /// Snaps, at the snap speed, to the item nearest to the focus.
    /// </summary>
    public void ScrollToNearest()
    {
        ScrollTo(m_SnapSpeed, CurrentDataItemIndex, false, false);
    }

    /// <summary>
    /// Puts the item at the index in focus at once, silently.
    /// </summary>
    public void SnapToItem(int index)
    {
        Initialize();
        m_ScrollBehaviour.Stop();
        m_State = eScrollState.IDLE;
        m_Position = Mathf.Clamp(index, 0, Mathf.Max(0, m_ItemContainers.Count - 1)) * m_FixedPadding;
        LayoutItems();
    }

    public ScrollDataItem GetSelectedComponent()
    {
        Initialize();
        if (m_ScrollData == null || m_ItemContainers.Count == 0)
        {
            return null;
        }
        return m_ScrollData.ComponentList[CurrentDataItemIndex];
    }

    public int GetItemIndexByItemId(string itemId)
    {
        return m_ScrollData.GetIndex(itemId);
    }

    /// <summary>
    /// Stops scrolling and forgets the items; they are taken again from the ScrollData when next needed.
    /// </summary>
    public void ClearScrollController()
    {
        m_ScrollBehaviour.Stop();
        m_State = eScrollState.IDLE;
        m_ItemContainers.Clear();
        m_Position = 0f;
        m_IsInitialized = false;
    }

    /// <summary>
    /// Takes the items of the ScrollData again and lays them out.
    /// </summary>
    public void ResetScrollController()
    {
        m_ScrollBehaviour.Stop();
        m_State = eScrollState.IDLE;
        Initialize(true);
    }

    #endregion

    #region Touch

    /// <summary>
    /// A finger went down on the scroller: it stops any movement and holds the content.
    /// </summary>
    internal void BeginDrag(ScrollTouchController touchController)
    {
        Initialize();
        m_ScrollBehaviour.Stop();
        m_State = eScrollState.DRAGGING;
        m_HasDragMoved = false;
        NotifyObservers(touchController);
    }

    /// <summary>
    /// The finger moved by a world distance; the content follows it along the axis.
    /// </summary>
    internal void Drag(ScrollTouchController touchController, Vector2 worldDelta, float deltaTime)
    {
        if (m_State != eScrollState.DRAGGING)
        {
            return;
        }

        float delta = m_Axis == eScrollAxis.HORIZONTAL ? -worldDelta.x : worldDelta.y;
        m_ScrollBehaviour.Track(delta, deltaTime);
        if (delta == 0f)
        {
            return;
        }

        m_Position = ClampDragPosition(m_Position + delta, 0f, MaxPosition);
        LayoutItems();

        if (!m_HasDragMoved)
        {
            m_HasDragMoved = true;
            NotifyObservers(eNotifyState.SCROLL_STARTED);
        }
        NotifyObservers(touchController);
    }

    /// <summary>
    /// The finger left: the content glides on and snaps, unless an observer scrolls it elsewhere.
    /// </summary>
    internal void EndDrag(ScrollTouchController touchController)
    {
        if (m_State == eScrollState.DRAGGING)
        {
            bool isOnItem = Mathf.Approximately(m_Position, CurrentDataItemIndex * m_FixedPadding);
            m_State = m_HasDragMoved || !isOnItem ? eScrollState.GLIDING : eScrollState.IDLE;
        }
        NotifyObservers(touchController);
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Takes the items of the ScrollData, once or again when forced, and lays them out.
    /// </summary>
    protected virtual void Initialize(bool force = false)
    {
        if (m_IsInitialized && !force)
        {
            return;
        }

        m_IsInitialized = true;
        m_ItemContainers.Clear();

        if (m_ScrollData != null)
        {
            m_ScrollData.Initialization(false);
            for (int i = 0; i < m_ScrollData.ComponentList.Count; i++)
            {
                m_ItemContainers.Add(m_ScrollData.ComponentList[i].gameObject);
            }
        }

        m_Position = Mathf.Clamp(m_Position, 0f, MaxPosition);
        LayoutItems();
    }

    /// <summary>
    /// Where a drag may take the content; the base lets it go past the ends (it snaps back on release).
    /// </summary>
    protected virtual float ClampDragPosition(float position, float min, float max)
    {
        return position;
    }

    /// <summary>
    /// Called when a scroll comes to rest on an item, before the observers hear of it.
    /// </summary>
    protected virtual void OnItemSnapped()
    {
    }

    #endregion

    #region Private Methods

    private void Arrive()
    {
        m_State = eScrollState.IDLE;
        m_Position = m_TargetPosition;
        LayoutItems();

        OnItemSnapped();
        NotifyObservers(eNotifyState.ITEM_SNAPPED);
        if (m_NotifyFinished)
        {
            m_NotifyFinished = false;
            NotifyObservers(eNotifyState.SCROLL_FINISHED);
        }
    }

    private void LayoutItems()
    {
        Vector3 focus = transform.position;
        for (int i = 0; i < m_ItemContainers.Count; i++)
        {
            GameObject container = m_ItemContainers[i];
            if (container == null)
            {
                continue;
            }

            float offset = i * m_FixedPadding - m_Position;
            Vector3 position = container.transform.position;
            if (m_Axis == eScrollAxis.HORIZONTAL)
            {
                position.x = focus.x + offset;
            }
            else
            {
                position.y = focus.y - offset;
            }
            container.transform.position = position;
        }
    }

    #endregion
}

/// <summary>
/// The glide of a scroller: the velocity a drag gives it and its slowing down after the release.
/// </summary>
[System.Serializable]
public class ScrollBehaviour
{
    /// <summary>
    /// The part of the velocity kept after one second of gliding.
    /// </summary>
    [SerializeField]
    private float m_DecelerationRate = 0.135f;

    /// <summary>
    /// Below this speed (units per second) the glide stops.
    /// </summary>
    [SerializeField]
    private float m_StopVelocity = 50f;

    private float m_CurrentVelocity;

    /// <summary>
    /// Units per second along the scroll, positive towards the later items.
    /// </summary>
    public float CurrentVelocity
    {
        get { return m_CurrentVelocity; }
    }

    public bool IsGliding
    {
        get { return m_CurrentVelocity != 0f; }
    }

    /// <summary>
    /// Follows a drag step: the velocity eases towards the step's speed.
    /// </summary>
    public void Track(float delta, float deltaTime)
    {
        if (deltaTime > 0f)
        {
            m_CurrentVelocity = Mathf.Lerp(m_CurrentVelocity, delta / deltaTime, Mathf.Clamp01(deltaTime * 10f));
        }
    }

    /// <summary>
    /// The distance glided over the time; the velocity then slows down, and stops below the stop velocity.
    /// </summary>
    public float Glide(float deltaTime)
    {
        float distance = m_CurrentVelocity * deltaTime;
        m_CurrentVelocity *= Mathf.Pow(m_DecelerationRate, deltaTime);
        if (Mathf.Abs(m_CurrentVelocity) < m_StopVelocity)
        {
            m_CurrentVelocity = 0f;
        }
        return distance;
    }

    public void Stop()
    {
        m_CurrentVelocity = 0f;
    }
}
