/*
 * Base class for collectible road objects. Initialization resets the collection state and
 * registers the pickup as on screen with the pickup controller, unless it is in that controller's
 * out-of-segment list; removal unregisters it. Once a collector claims the pickup, each physics
 * update pulls it toward the collector with a lerp factor that grows every step. Subclasses react
 * through OnPickedUp, which runs only on the first claim.
 */
using TelraTia.BBDrift.GameModes;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.VFX;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    public class Pickup : TelraTia.BBDrift.Common.GameEntityCollidable, TelraTia.BBDrift.Common.IPoolable
    {
        private const float BASE_COLLECTION_MOVE_SPEED = 5f;
        private const float COLLECTION_MOVE_SPEED_INCREMENT = 0.25f;

        private const string PICK_TYPE_TOOLTIP = "Used to determine if the pickup has been unlocked and can be spawned. Has a workaround to force spawn, set to NONE.";

        [SerializeField]
        [Tooltip( PICK_TYPE_TOOLTIP )]
        protected CarUtilities.ePickup m_PickupType;

        [Tooltip("The boost effect controller will only take action if the 'Baked In Particles' is null.\n "
            + "If you want this effect controller to manage the particles, set Baked In Particles to nothing.")]
        [SerializeField]
        protected BoostEffectController m_BoostEffectController;

        protected PickupCollector m_Collector;

        // do not get PickupController directly, use the property
        private PickupController m_PickupController;
        private float m_CollectionMoveSpeed = 5f;

        /// <summary>
        /// Resolved from the service locator on first use and then cached. A null result is looked
        /// up again on the next access.
        /// </summary>
        protected PickupController PickupControllerService
        {
            get
            {
                if( m_PickupController == null )
                {
                    m_PickupController = Common.InGameServiceLocator.Instance.GetService<PickupController>();
                }

                return m_PickupController;
            }
        }

        /// <summary>
        /// Boosts never count as picked up here, even once a collector is set.
        /// </summary>
        public bool IsPickedUp { get { return m_Collector != null && !(this is Boost); } }

        public CarUtilities.ePickup PickupType {  get { return m_PickupType; } }

        public virtual int StartingPoolSize()
        {
            return 10;
        }

        public override void OnPhysicsUpdate()
        {
            base.OnPhysicsUpdate();

            // The pull stops once the collider is disabled. Example: at a delta of 1/60 s, the
            // first step covers 5/60, about 8%, of the gap, and the speed then rises by 0.25 each
            // physics update.
            if( m_Collector != null && m_Collider.enabled )
            {
                // straight to attraction
                transform.position = Vector3.Lerp( transform.position, m_Collector.transform.position, m_CollectionMoveSpeed * Time.deltaTime );
                m_CollectionMoveSpeed += COLLECTION_MOVE_SPEED_INCREMENT;
            }
        }


        public override void Initialize( ColorizeController colorizer, eGameModeStateId segmentState = null )
        {
            base.Initialize( colorizer );

            // Clears any collector from a previous use, so a pooled pickup starts uncollected.
            m_Collector = null;
            m_CollectionMoveSpeed = 5f;

            if( !PickupControllerService.NotInSegmentPickups.Contains( this ) )
            {
                PickupControllerService.OnScreenPickups.Add( this );
            }
        }

        public override void OnDestroyEntity( Vector2 velocity, Vector2 contactPoint )
        {
            base.OnDestroyEntity( velocity, contactPoint );
            if( m_BoostEffectController != null && m_BakedInParticles == null )
            {
                m_BoostEffectController.ActivateParticleSystem();
            }
        }

        public override void OnRemoved()
        {
            base.OnRemoved();

            // Skipped when the locator instance is null, so the controller isn't looked up through
            // it.
            if( !Common.InGameServiceLocator.IsInstanceNull )
            {
                PickupControllerService.OnScreenPickups.Remove( this );
            }
        }

        protected override void InternalInit()
        {
            base.InternalInit();

            if( !Singleton<BoostDataManager>.Instance.IsPickupUnlocked( m_PickupType ) )
            {
                gameObject.SetActive( false );
            }

            // make this higher to put below boost but above all other objects in the road segment
            transform.position = new Vector3( transform.position.x, transform.position.y, -14f );
        }

        public override CollisionMediator.eColliderType ColliderType()
        {
            return CollisionMediator.eColliderType.PICKUP;
        }

        public void PickedUp( PickupCollector collector )
        {
            // A later claim replaces the collector but doesn't run OnPickedUp again, so currency
            // and effects are granted once per use.
            PickupCollector oldCollector = m_Collector;
            m_Collector = collector;

            if( oldCollector == null )
            {
                OnPickedUp();
            }
        }

        protected virtual void OnPickedUp()
        {
        }
    }
}
