using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    /// <summary>
    /// Takes the steering finger that touches its collider and gives its position in the main camera's
    /// viewport (0 to 1 on each axis) while it is down; null when no finger steers.
    /// </summary>
    public class ViewportTouchHandler : MonoBehaviour, ITouchHandler
    {
        private int? m_FingerId;
        private Vector2? m_CurrentViewportPosition;

        public Vector2? CurrentViewportPosition
        {
            get { return m_CurrentViewportPosition; }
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
            m_CurrentViewportPosition = ToViewport(evt.position);
            return true;
        }

        public void FingerMove(TouchEvent evt)
        {
            if (m_FingerId == evt.fingerId)
            {
                m_CurrentViewportPosition = ToViewport(evt.position);
            }
        }

        public void FingerEnd(TouchEvent evt)
        {
            if (m_FingerId == evt.fingerId)
            {
                m_FingerId = null;
                m_CurrentViewportPosition = null;
            }
        }

        public void FingerCancel(TouchEvent evt)
        {
            FingerEnd(evt);
        }

        #endregion

        private static Vector2 ToViewport(Vector2 screenPosition)
        {
            Camera camera = CameraManager.Instance.MainCamera;
            return new Vector2(screenPosition.x / camera.pixelWidth, screenPosition.y / camera.pixelHeight);
        }
    }
}
