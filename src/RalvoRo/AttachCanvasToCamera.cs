/*
 * On each enable, switches the required Canvas to screen-space-camera rendering and points it at
 * the world or GUI camera that CameraManager.Instance provides, chosen by m_CameraToAttachTo.
 */
using UnityEngine;

namespace RalvoRo
{
    [RequireComponent(typeof(Canvas))]
    public class AttachCanvasToCamera : MonoBehaviour
    {
        [SerializeField] private eCameraTypes m_CameraToAttachTo;

        public void OnEnable()
        {
            var canvas = GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceCamera;

            // Any other camera type leaves the canvas's worldCamera unchanged.
            if (m_CameraToAttachTo == eCameraTypes.World)
            {
                canvas.worldCamera = CameraManager.Instance.MainCamera;
            }
            else if (m_CameraToAttachTo == eCameraTypes.GUI)
            {
                canvas.worldCamera = CameraManager.Instance.GUICamera;
            }
        }
    }
}
