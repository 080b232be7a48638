using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.ExecutionOrder;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    /// <summary>
    /// Takes the steering finger that touches its collider and gives its position in the main camera's
    /// viewport (0 to 1 on each axis) while it is down; null when no finger steers. The run is played by holding it:
    /// lifting it pauses the run, where pausing is allowed, and putting it down again resumes the run (the pause
    /// menu's "hold to play").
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

            PauseController pause = RunPause;
            if (pause != null && pause.IsPaused)
            {
                pause.Resume();
            }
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

                PauseController pause = RunPause;
                if (pause != null && !pause.IsPaused && pause.CanPause)
                {
                    pause.Pause(PauseController.ePauseType.GAME_SCENE);
                }
            }
        }

        public void FingerCancel(TouchEvent evt)
        {
            FingerEnd(evt);
        }

        #endregion

        /// <summary>
        /// The pause of the run under way; null out of a run.
        /// </summary>
        private static PauseController RunPause
        {
            get { return ExecutionOrderParent.IsGameSceneRunning && !InGameServiceLocator.IsInstanceNull ? InGameServiceLocator.Instance.GetService<PauseController>() : null; }
        }

        private static Vector2 ToViewport(Vector2 screenPosition)
        {
            Camera camera = CameraManager.Instance.MainCamera;
            return new Vector2(screenPosition.x / camera.pixelWidth, screenPosition.y / camera.pixelHeight);
        }
    }
}
