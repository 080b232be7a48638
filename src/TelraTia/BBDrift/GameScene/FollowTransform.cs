/*
 * Copies selected axes of another transform onto this object: world position, world Euler rotation
 * and local scale. It does this in Update, in LateUpdate, or on the physics tick, depending on the
 * chosen mode; the physics tick comes through a PhysicsUpdateController that this component
 * registers with in Awake. Axes that are not followed are reset each time to the local values
 * captured in Awake. It can also mirror the target's activeInHierarchy. IsFollowing gates all
 * three update paths.
 */
using UnityEngine;
using TelraTia.BBDrift.ExecutionOrder;
using TelraTia.BBDrift.Common;

namespace TelraTia.BBDrift.GameScene
{
    public class FollowTransform : MonoBehaviour, IPhysicsUpdate
    {
        /// <summary>
        /// This flag gates following on every frame, not just when the component is enabled.
        /// IsFollowing reads and writes it.
        /// </summary>
        [SerializeField]
        protected bool m_StartFollowingOnEnable = true;

        /// <summary>
        /// Chooses which one of the three callbacks runs Follow; the other two do nothing.
        /// </summary>
        public enum UpdateType
        {
            Update,
            FixedUpdate,
            LateUpdate
        }

        [SerializeField]
        protected Transform m_TransformToFollow;

        [SerializeField]
        protected UpdateType m_UpdateType;

        /// <summary>
        /// When set, each Follow copies the target's activeInHierarchy onto this GameObject. After
        /// this object is deactivated, Unity stops calling its Update and LateUpdate, so in those
        /// modes it cannot turn itself back on.
        /// </summary>
        [SerializeField]
        protected bool m_FollowActiveInHierarchy;

        [Header("Position")]
        [SerializeField]
        protected bool m_FollowPositionX;
        [SerializeField]
        protected bool m_FollowPositionY;
        [SerializeField]
        protected bool m_FollowPositionZ;

        /// <summary>
        /// Scale follows the target's localScale, not its world scale.
        /// </summary>
        [Header("Local Scale")]
        [SerializeField]
        protected bool m_FollowScaleX;
        [SerializeField]
        protected bool m_FollowScaleY;
        [SerializeField]
        protected bool m_FollowScaleZ;

        [Header("Rotation")]
        [SerializeField]
        protected bool m_FollowRotationX;
        [SerializeField]
        protected bool m_FollowRotationY;
        [SerializeField]
        protected bool m_FollowRotationZ;

        /// <summary>
        /// Scratch vectors that Follow overwrites each call; what they hold between calls has no
        /// meaning.
        /// </summary>
        private Vector3 m_Position;
        private Vector3 m_Eulers;
        private Vector3 m_Scale;

        /// <summary>
        /// Captured once in Awake. Each Follow writes these back into the axes that are not
        /// followed, so anything else that changes those local axes gets overwritten.
        /// </summary>
        private Vector3 m_InitialLocalPosition;
        private Vector3 m_InitialLocalEulers;
        private Vector3 m_InitialLocalScale;

        public bool IsFollowing
        {
            get { return m_StartFollowingOnEnable; }
            set { m_StartFollowingOnEnable = value; }
        }

        /// <summary>
        /// Captures the starting local values before registering, so the physics path never runs
        /// without them.
        /// </summary>
        protected void Awake()
        {
            m_InitialLocalPosition = transform.localPosition;
            m_InitialLocalScale = transform.localScale;
            m_InitialLocalEulers = transform.localEulerAngles;

            InGameServiceLocator.Instance.GetService<PhysicsUpdateController>().RegisterBehaviour(this);
        }

        /// <summary>
        /// Checks IsInstanceNull before reading Instance, because the locator may already be gone
        /// when this is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            if (!InGameServiceLocator.IsInstanceNull)
            {
                PhysicsUpdateController physicsUpdate = InGameServiceLocator.Instance.GetService<PhysicsUpdateController>();
                if (physicsUpdate != null)
                {
                    physicsUpdate.UnregisterBehaviour(this);
                }
            }
        }

        protected void Update()
        {
            if (m_StartFollowingOnEnable && m_UpdateType == UpdateType.Update)
            {
                Follow();
            }
        }

        /// <summary>
        /// Called by the PhysicsUpdateController this component registered with, not by Unity's
        /// FixedUpdate.
        /// </summary>
        public void OnPhysicsUpdate()
        {
            if (m_StartFollowingOnEnable && m_UpdateType == UpdateType.FixedUpdate)
            {
                Follow();
            }
        }

        protected void LateUpdate()
        {
            if (m_StartFollowingOnEnable && m_UpdateType == UpdateType.LateUpdate)
            {
                Follow();
            }
        }

        protected void Follow()
        {
            if (m_TransformToFollow != null)
            {
                if (m_FollowActiveInHierarchy)
                {
                    gameObject.SetActive(m_TransformToFollow.gameObject.activeInHierarchy);
                }

                // This works in two passes. The first sets the world position, taking followed
                // axes from the target and other axes from this object's own world position. The
                // second rewrites the unfollowed local axes to their Awake values. Example: parent
                // at (0,5,0), starting local position (1,2,3), following X only, target x = 10.
                // After both passes the local position is (10,2,3) and the world position is
                // (10,7,3).
                if (m_FollowPositionX || m_FollowPositionY || m_FollowPositionZ)
                {
                    m_Position.x = m_FollowPositionX ? m_TransformToFollow.position.x : transform.position.x;
                    m_Position.y = m_FollowPositionY ? m_TransformToFollow.position.y : transform.position.y;
                    m_Position.z = m_FollowPositionZ ? m_TransformToFollow.position.z : transform.position.z;
                    transform.position = m_Position;

                    m_Position.x = !m_FollowPositionX ? m_InitialLocalPosition.x : transform.localPosition.x;
                    m_Position.y = !m_FollowPositionY ? m_InitialLocalPosition.y : transform.localPosition.y;
                    m_Position.z = !m_FollowPositionZ ? m_InitialLocalPosition.z : transform.localPosition.z;
                    transform.localPosition = m_Position;
                }

                // Rotation uses the same two passes on Euler angles: world angles first, then the
                // unfollowed local angles are reset to their starting values.
                if (m_FollowRotationX || m_FollowRotationY || m_FollowRotationZ)
                {
                    m_Eulers.x = m_FollowRotationX ? m_TransformToFollow.eulerAngles.x : transform.eulerAngles.x;
                    m_Eulers.y = m_FollowRotationY ? m_TransformToFollow.eulerAngles.y : transform.eulerAngles.y;
                    m_Eulers.z = m_FollowRotationZ ? m_TransformToFollow.eulerAngles.z : transform.eulerAngles.z;
                    transform.eulerAngles = m_Eulers;

                    m_Eulers.x = !m_FollowRotationX ? m_InitialLocalEulers.x : transform.localEulerAngles.x;
                    m_Eulers.y = !m_FollowRotationY ? m_InitialLocalEulers.y : transform.localEulerAngles.y;
                    m_Eulers.z = !m_FollowRotationZ ? m_InitialLocalEulers.z : transform.localEulerAngles.z;
                    transform.localEulerAngles = m_Eulers;
                }

                // Both sides use local scale here, so the first write is already local. The second
                // pass only resets the unfollowed axes to their starting scale.
                if (m_FollowScaleX || m_FollowScaleY || m_FollowScaleZ)
                {
                    m_Scale.x = m_FollowScaleX ? m_TransformToFollow.localScale.x : transform.localScale.x;
                    m_Scale.y = m_FollowScaleY ? m_TransformToFollow.localScale.y : transform.localScale.y;
                    m_Scale.z = m_FollowScaleZ ? m_TransformToFollow.localScale.z : transform.localScale.z;
                    transform.localScale = m_Scale;

                    m_Scale.x = !m_FollowScaleX ? m_InitialLocalScale.x : transform.localScale.x;
                    m_Scale.y = !m_FollowScaleY ? m_InitialLocalScale.y : transform.localScale.y;
                    m_Scale.z = !m_FollowScaleZ ? m_InitialLocalScale.z : transform.localScale.z;
                    transform.localScale = m_Scale;
                }
            }
        }
    }
}
