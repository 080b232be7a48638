using UnityEngine;

/// <summary>
/// The touch area of a scroller: it takes one finger, follows its phase and drags its
/// <see cref="ScrollItemController"/> by the finger's movement in the GUI camera's world.
/// </summary>
public class ScrollTouchController : MonoBehaviour, ITouchHandler
{
    public enum TouchStates
    {
        TouchStart,
        TouchMove,
        TouchEnd
    }

    [SerializeField]
    private ScrollItemController m_ScrollItemController;

    private TouchStates m_TouchState = TouchStates.TouchEnd;
    private int? m_FingerId;

    public TouchStates TouchState
    {
        get { return m_TouchState; }
    }

    public GameObject Owner
    {
        get { return gameObject; }
    }

    #region ITouchHandler implementation

    public bool FingerBegin(TouchEvent evt)
    {
        if (m_FingerId != null)
        {
            return false;
        }

        m_FingerId = evt.fingerId;
        m_TouchState = TouchStates.TouchStart;
        m_ScrollItemController.BeginDrag(this);
        return true;
    }

    public void FingerMove(TouchEvent evt)
    {
        if (m_FingerId != evt.fingerId)
        {
            return;
        }

        Camera camera = CameraManager.Instance.GUICamera;
        Vector2 worldDelta = camera.ScreenToWorldPoint(evt.position) - camera.ScreenToWorldPoint(evt.position - evt.deltaPosition);

        m_TouchState = TouchStates.TouchMove;
        m_ScrollItemController.Drag(this, worldDelta, Time.unscaledDeltaTime);
    }

    public void FingerEnd(TouchEvent evt)
    {
        if (m_FingerId != evt.fingerId)
        {
            return;
        }

        m_FingerId = null;
        m_TouchState = TouchStates.TouchEnd;
        m_ScrollItemController.EndDrag(this);
    }

    public void FingerCancel(TouchEvent evt)
    {
        FingerEnd(evt);
    }

    #endregion
}
