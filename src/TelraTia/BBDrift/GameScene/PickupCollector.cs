/*
 * The car-side trigger that collects pickups. Trigger entries are forwarded to the collision
 * mediator, and the collision and trigger callbacks here are empty. PickedUp claims a pickup for
 * this collector and, unless the claim came from the magnet, hands boosts to the boost controller.
 * GiveCurrency passes amounts on to the currency updater.
 */
using TelraTia.BBDrift.Currencies;
using TelraTia.VirtualCurrencies;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    public class PickupCollector : MonoBehaviour, ICollisionHandler
    {
        [SerializeField]
        private CurrencyUpdater m_CurrencyUpdater;

        [SerializeField]
        private Collider2D m_Collider;

        [SerializeField]
        private BoostController m_BoostController;

        private void OnTriggerEnter2D( Collider2D other )
        {
            // Reports its own collider and the other one; ColliderType tags this side as a pickup
            // collector.
            SingletonComponent<CollisionMediator>.Instance.AddTriggerEnter2D( m_Collider, other );
        }

        public CollisionMediator.eColliderType ColliderType()
        {
            return CollisionMediator.eColliderType.PICKUP_COLLECTOR;
        }

        public Collider2D Collider()
        {
            return m_Collider;
        }

        public GameObject GameObject()
        {
            return gameObject;
        }

        #region Collision
        public void DoCollisionEnter( ICollisionHandler other, Collision2D collisionInfo )
        { }

        public void DoCollisionEnterNoDamage( ICollisionHandler other, Collision2D collisionInfo )
        { }

        public void DoCollisionStay( ICollisionHandler other, Collision2D collisionInfo )
        { }

        public void DoCollisionStayNoDamage( ICollisionHandler other, Collision2D collisionInfo )
        { }

        public void DoCollisionExit( ICollisionHandler other, Collision2D collisionInfo )
        { }

        public void DoCollisionExitNoDamage( ICollisionHandler other, Collision2D collisionInfo )
        { }

        // Triggers
        public void DoTriggerEnter( ICollisionHandler other )
        { }

        public void DoTriggerEnterNoDamage( ICollisionHandler other )
        { }

        public void DoTriggerStay( ICollisionHandler other )
        { }

        public void DoTriggerStayNoDamage( ICollisionHandler other )
        { }

        public void DoTriggerExit( ICollisionHandler other )
        { }

        public void DoTriggerExitNoDamage( ICollisionHandler other )
        { }
        #endregion

        #region Pickups
        /// <summary>
        /// T selects the currency type, and the amount is passed through unchanged.
        /// </summary>
        public void GiveCurrency<T>( int amount ) where T : ICurrency
        {
            m_CurrencyUpdater.GiveCurrency<T>( null, amount );
        }

        public void PickedUp( Pickup pickup, bool fromMagnet = false )
        {
            if( pickup != null )
            {
                // Claiming happens before the boost is added, so the pickup already has its
                // collector when the boost controller receives it.
                pickup.PickedUp( this );

                // A magnet pull only marks the pickup as collected; boosts reached this way are
                // not added.
                if( !fromMagnet )
                {
                    var boost = pickup as Boost;
                    if( boost != null )
                    {
                        m_BoostController.AddBoost( boost );
                    }
                }
            }
        }
        #endregion
    }
}
