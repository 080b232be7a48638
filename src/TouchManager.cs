using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Central touch dispatcher. Each frame it reads the touches that Input reports, turns them into
/// <see cref="TouchEvent"/>s and hands each finger to the nearest touched object whose
/// <see cref="ITouchHandler"/> or <see cref="ITouchable"/> takes it; that object then gets the finger's
/// moves and end. The GUI camera's objects lie over the main camera's. It can be switched off globally.
/// </summary>
public class TouchManager : SingletonComponent<TouchManager>
{
    /// <summary>
    /// A finger being followed and the objects that took it.
    /// </summary>
    private class sFinger
    {
        public readonly List<ITouchHandler> m_Handlers = new List<ITouchHandler>();
        public readonly List<ITouchable> m_Touchables = new List<ITouchable>();
        public TouchEvent m_LastEvent;
    }

    /// <summary>
    /// A collider under the finger, in the order the touch reaches it.
    /// </summary>
    private struct sHit
    {
        public GameObject m_Target;
        public int m_CameraOrder;
        public float m_Depth;
    }

    public event Action<TouchEvent> OnTouchBegan;
    public event Action<TouchEvent> OnTouchEnded;

    private readonly Dictionary<int, sFinger> m_Fingers = new Dictionary<int, sFinger>();
    private bool m_IsHandlingTouches = true;

    #region Properties

    /// <summary>
    /// Whether touches are read and dispatched; switching it off cancels the fingers being followed.
    /// </summary>
    public bool IsHandlingTouches
    {
        get { return m_IsHandlingTouches; }
        set
        {
            if (m_IsHandlingTouches && !value)
            {
                m_IsHandlingTouches = false;
                CancelAllTouches();
            }
            m_IsHandlingTouches = value;
        }
    }

    #endregion

    #region MonoBehaviour

    private void Update()
    {
        for (int i = 0; i < Input.touchCount && m_IsHandlingTouches; i++)
        {
            Touch touch = Input.GetTouch(i);
            TouchEvent evt = ToTouchEvent(touch);

            switch (touch.phase)
            {
                case TouchPhase.Began:
                    TouchBegan(evt);
                    break;
                case TouchPhase.Moved:
                case TouchPhase.Stationary:
                    TouchMoved(evt);
                    break;
                case TouchPhase.Ended:
                    TouchEnded(evt);
                    break;
                case TouchPhase.Canceled:
                    TouchCanceled(evt);
                    break;
            }
        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Cancels every finger being followed: the handlers that took them get FingerCancel, and their later
    /// moves and ends are ignored. ITouchable has no cancel: its objects just stop getting the finger.
    /// </summary>
    public void CancelAllTouches()
    {
        List<sFinger> fingers = new List<sFinger>(m_Fingers.Values);
        m_Fingers.Clear();

        for (int i = 0; i < fingers.Count; i++)
        {
            TouchEvent evt = fingers[i].m_LastEvent;
            evt.phase = TouchPhase.Canceled;
            evt.deltaPosition = Vector2.zero;

            for (int j = 0; j < fingers[i].m_Handlers.Count; j++)
            {
                if (IsAlive(fingers[i].m_Handlers[j]))
                {
                    fingers[i].m_Handlers[j].FingerCancel(evt);
                }
            }
        }
    }

    #endregion

    #region Touch Phases

    private void TouchBegan(TouchEvent evt)
    {
        if (m_Fingers.ContainsKey(evt.fingerId))
        {
            return;
        }

        sFinger finger = new sFinger();
        finger.m_LastEvent = evt;
        m_Fingers.Add(evt.fingerId, finger);

        if (OnTouchBegan != null)
        {
            OnTouchBegan(evt);
        }

        List<sHit> hits = HitTest(evt.position);
        for (int i = 0; i < hits.Count; i++)
        {
            if (Offer(hits[i].m_Target, evt, finger))
            {
                break;
            }
        }
    }

    private void TouchMoved(TouchEvent evt)
    {
        sFinger finger;
        if (!m_Fingers.TryGetValue(evt.fingerId, out finger))
        {
            return;
        }

        finger.m_LastEvent = evt;

        for (int i = 0; i < finger.m_Handlers.Count; i++)
        {
            if (IsAlive(finger.m_Handlers[i]))
            {
                finger.m_Handlers[i].FingerMove(evt);
            }
        }

        for (int i = 0; i < finger.m_Touchables.Count; i++)
        {
            if (IsAlive(finger.m_Touchables[i]))
            {
                finger.m_Touchables[i].OnTouchMoved(evt);
            }
        }
    }

    private void TouchEnded(TouchEvent evt)
    {
        sFinger finger;
        if (!m_Fingers.TryGetValue(evt.fingerId, out finger))
        {
            return;
        }

        m_Fingers.Remove(evt.fingerId);

        for (int i = 0; i < finger.m_Handlers.Count; i++)
        {
            if (IsAlive(finger.m_Handlers[i]))
            {
                finger.m_Handlers[i].FingerEnd(evt);
            }
        }

        for (int i = 0; i < finger.m_Touchables.Count; i++)
        {
            if (IsAlive(finger.m_Touchables[i]))
            {
                finger.m_Touchables[i].OnTouchEnded(evt);
            }
        }

        if (OnTouchEnded != null)
        {
            OnTouchEnded(evt);
        }
    }

    private void TouchCanceled(TouchEvent evt)
    {
        sFinger finger;
        if (!m_Fingers.TryGetValue(evt.fingerId, out finger))
        {
            return;
        }

        m_Fingers.Remove(evt.fingerId);

        for (int i = 0; i < finger.m_Handlers.Count; i++)
        {
            if (IsAlive(finger.m_Handlers[i]))
            {
                finger.m_Handlers[i].FingerCancel(evt);
            }
        }
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Offers the finger to the touch components of the object; true if one of them took it.
    /// </summary>
    private bool Offer(GameObject target, TouchEvent evt, sFinger finger)
    {
        MonoBehaviour[] components = target.GetComponents<MonoBehaviour>();
        for (int i = 0; i < components.Length; i++)
        {
            MonoBehaviour component = components[i];
            if (component == null || !component.isActiveAndEnabled)
            {
                continue;
            }

            ITouchHandler handler = component as ITouchHandler;
            if (handler != null && handler.FingerBegin(evt))
            {
                finger.m_Handlers.Add(handler);
            }

            ITouchable touchable = component as ITouchable;
            if (touchable != null && touchable.OnTouchBegan(evt))
            {
                finger.m_Touchables.Add(touchable);
            }
        }

        return finger.m_Handlers.Count > 0 || finger.m_Touchables.Count > 0;
    }

    /// <summary>
    /// The live colliders under the screen position: the GUI camera's first, then the main camera's, each
    /// nearest to its camera first.
    /// </summary>
    private List<sHit> HitTest(Vector2 screenPosition)
    {
        List<sHit> hits = new List<sHit>();

        Camera guiCamera = CameraManager.Instance.GUICamera;
        Camera mainCamera = CameraManager.Instance.MainCamera;

        AddHits(guiCamera, 0, screenPosition, hits);
        if (mainCamera != guiCamera)
        {
            AddHits(mainCamera, 1, screenPosition, hits);
        }

        hits.Sort((a, b) => a.m_CameraOrder != b.m_CameraOrder ? a.m_CameraOrder.CompareTo(b.m_CameraOrder) : a.m_Depth.CompareTo(b.m_Depth));
        return hits;
    }

    private void AddHits(Camera camera, int cameraOrder, Vector2 screenPosition, List<sHit> hits)
    {
        if (camera == null || !camera.isActiveAndEnabled)
        {
            return;
        }

        Collider[] colliders = FindObjectsOfType<Collider>();
        for (int i = 0; i < colliders.Length; i++)
        {
            if (colliders[i].enabled)
            {
                AddHit(camera, cameraOrder, screenPosition, colliders[i].gameObject, colliders[i].bounds, hits);
            }
        }

        Collider2D[] colliders2D = FindObjectsOfType<Collider2D>();
        for (int i = 0; i < colliders2D.Length; i++)
        {
            if (colliders2D[i].enabled)
            {
                AddHit(camera, cameraOrder, screenPosition, colliders2D[i].gameObject, colliders2D[i].bounds, hits);
            }
        }
    }

    private void AddHit(Camera camera, int cameraOrder, Vector2 screenPosition, GameObject target, Bounds bounds, List<sHit> hits)
    {
        if ((camera.cullingMask & (1 << target.layer)) == 0)
        {
            return;
        }

        float depth = camera.WorldToViewportPoint(bounds.center).z;
        if (depth < 0f)
        {
            return;
        }

        Vector3 point = camera.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, depth));
        if (point.x >= bounds.min.x && point.x <= bounds.max.x && point.y >= bounds.min.y && point.y <= bounds.max.y)
        {
            hits.Add(new sHit { m_Target = target, m_CameraOrder = cameraOrder, m_Depth = depth });
        }
    }

    /// <summary>
    /// Whether the component that took a finger still exists (they are all MonoBehaviours).
    /// </summary>
    private static bool IsAlive(object touchComponent)
    {
        return (touchComponent as UnityEngine.Object) != null;
    }

    private static TouchEvent ToTouchEvent(Touch touch)
    {
        TouchEvent evt = new TouchEvent();
        evt.fingerId = touch.fingerId;
        evt.position = touch.position;
        evt.deltaPosition = touch.deltaPosition;
        evt.deltaTime = touch.deltaTime;
        evt.tapCount = touch.tapCount;
        evt.phase = touch.phase;
        return evt;
    }

    #endregion
}
