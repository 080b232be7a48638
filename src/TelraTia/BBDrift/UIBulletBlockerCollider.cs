/*
 * Forwards trigger entries on its collider to the CollisionMediator singleton and identifies
 * itself as a BULLET_BLOCK handler. All of its collision and trigger callbacks are empty, so this
 * object takes no action itself.
 */
using UnityEngine;

namespace TelraTia.BBDrift {
    public class UIBulletBlockerCollider : MonoBehaviour, ICollisionHandler {

        [SerializeField] Collider2D m_Collider;

        void OnTriggerEnter2D(Collider2D col) {
            // The serialized m_Collider, not the collider that raised the event, is reported as
            // this side, so it must be assigned.
            SingletonComponent<CollisionMediator>.Instance.AddTriggerEnter2D(this.m_Collider, col);
        }

		#region ICollisionHandler
        public CollisionMediator.eColliderType ColliderType() {
            return CollisionMediator.eColliderType.BULLET_BLOCK;
        }
        public Collider2D Collider() {
            return m_Collider;
        }
        public GameObject GameObject() {
            return this.gameObject;
        }
        /// <summary>
        /// These empty bodies satisfy ICollisionHandler, so dispatching any callback to this object
        /// does nothing.
        /// </summary>
        public void DoCollisionEnter(ICollisionHandler other, Collision2D collisionInfo){ }
        public void DoCollisionEnterNoDamage(ICollisionHandler other, Collision2D collisionInfo) { }
        public void DoCollisionStay(ICollisionHandler other, Collision2D collisionInfo) { }
        public void DoCollisionStayNoDamage(ICollisionHandler other, Collision2D collisionInfo) { }
        public void DoCollisionExit(ICollisionHandler other, Collision2D collisionInfo) { }
        public void DoCollisionExitNoDamage(ICollisionHandler other, Collision2D collisionInfo) { }

        public void DoTriggerEnter(ICollisionHandler other) { }
        public void DoTriggerEnterNoDamage(ICollisionHandler other) { }
        public void DoTriggerStay(ICollisionHandler other) { }
        public void DoTriggerStayNoDamage(ICollisionHandler other) { }
        public void DoTriggerExit(ICollisionHandler other) { }
        public void DoTriggerExitNoDamage(ICollisionHandler other) { }
		#endregion ICollisionHandler
	}
}
