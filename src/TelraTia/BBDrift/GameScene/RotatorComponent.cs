using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    /// <summary>
    /// Component to be attached to objects that need to rotate constantly.
    /// </summary>
    public class RotatorComponent : MonoBehaviour, BBDrift.ExecutionOrder.IPhysicsUpdate
    {
        /// <summary>
        /// Whether the object is going to be rotating or not.
        /// </summary>
        public bool m_IsOn = true;

        /// <summary>
        /// The rotations per seconds for the object.
        /// </summary>
        [SerializeField]
        protected float m_RotationsPerSeconds = 1f;

        /// <summary>
        /// Local Rotation on start.
        /// </summary>
        private Vector3 m_StartRotation = Vector3.zero;

        /// <summary>
        /// The current rotation of the object.
        /// </summary>
        private Vector3 m_CurrentRotation = Vector3.zero;

        #region Mono Behaviour Methods

        /// <summary>
        /// Awake's this instance.
        /// </summary>
        void Awake()
        {
            // Rotation is tracked in a separate vector so x and y stay at their start values and z
            // is never read back from the transform.
            m_StartRotation = transform.localEulerAngles;
            m_CurrentRotation = m_StartRotation;

            // Rotation is driven by the PhysicsUpdateController, not Update. The locator and
            // controller must already exist when this Awake runs.
            BBDrift.Common.InGameServiceLocator.Instance.GetService<BBDrift.ExecutionOrder.PhysicsUpdateController>().RegisterBehaviour(this);
        }

        void OnDestroy()
        {
            // The locator may already be gone when this object is destroyed, for example during
            // teardown. Then there is nothing to unregister from.
            if (!BBDrift.Common.InGameServiceLocator.IsInstanceNull)
            {
                BBDrift.ExecutionOrder.PhysicsUpdateController controller = BBDrift.Common.InGameServiceLocator.Instance.GetService<BBDrift.ExecutionOrder.PhysicsUpdateController>();

                if (controller != null)
                {
                    controller.UnregisterBehaviour(this);
                }
            }
        }

        #endregion

        #region IPhysicsUpdate

        /// <summary>
        /// Applies a rotation to the local rotation of the object.
        /// </summary>
        public void OnPhysicsUpdate()
        {
            if (m_IsOn)
            {
                // Increment a z Rotation.
                m_CurrentRotation.z = (m_CurrentRotation.z + m_RotationsPerSeconds * 360f * Time.deltaTime) % 360f;
                // Example: at 1 rotation per second and deltaTime 0.02, z advances 7.2 degrees per
                // call. The modulo keeps z within -360 to 360, and negative speeds spin the other
                // way.
                transform.localEulerAngles = m_CurrentRotation;
            }
        }
        #endregion
    }
}
