/*
 * Keeps a collider in the main camera's world at the point shown under this GUI object. It
 * registers with the PhysicsUpdateController in Awake and, while the locator still exists,
 * unregisters on destroy. Start caches both cameras and the transforms, which OnPhysicsUpdate
 * relies on.
 */
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.ExecutionOrder;
using UnityEngine;

namespace TelraTia.BBDrift
{
    public class UIBulletBlocker : MonoBehaviour, IPhysicsUpdate
    {
        [SerializeField]
        private Collider2D m_MainCameraCollider = null;

        private Camera m_MainCamera = null;
        private Camera m_GUICamera = null;
        private Transform m_Transform = null;
        private Transform m_MainCameraColliderTransform = null;

        private void Awake()
        {
            InGameServiceLocator.Instance.GetService<PhysicsUpdateController>().RegisterBehaviour(this);
        }

        private void OnDestroy()
        {
            if (InGameServiceLocator.IsInstanceNull == false)
            {
                PhysicsUpdateController controller = InGameServiceLocator.Instance.GetService<PhysicsUpdateController>();
                if (controller != null)
                {
                    controller.UnregisterBehaviour(this);
                }
            }
        }

        // Use this for initialization
        void Start()
        {
            m_Transform = transform;
            m_MainCamera = CameraManager.Instance.MainCamera;
            m_GUICamera = CameraManager.Instance.GUICamera;

            m_MainCameraColliderTransform = m_MainCameraCollider.transform;
        }

        public void OnPhysicsUpdate()
        {
            Vector3 position = m_Transform.position;
            // Viewport coordinates are shared by both cameras. The z from WorldToViewportPoint,
            // the distance from the GUI camera, is reused as the distance in front of the main
            // camera.
            position = m_GUICamera.WorldToViewportPoint(position);
            position = m_MainCamera.ViewportToWorldPoint(position);
            m_MainCameraColliderTransform.position = position;
        }
    } //end of class
}
