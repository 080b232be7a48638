/*
 * A magnet boost that, on every boost update, finds every collider within the car's magnet radius
 * around the collector and marks each pickup among them as collected. Its duration and effect
 * scale come from config tables indexed by the pickup's level.
 */
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameModes;
using TelraTia.BBDrift.GameScene;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    public class Magnet : Boost
    {
        private const float BASE_MAGNET_RADIUS = 4f;

        public override float Duration => Singleton<ConfigLoader>.Instance.BoostConfig.ActiveConfig.MagnetDuration[Singleton<BoostDataManager>.Instance.PickupLevel( m_PickupType )];

        public override eType BoostType => eType.MAGNET;

        public override void Initialize( ColorizeController colorizer, eGameModeStateId segmentState = null )
        {
            base.Initialize( colorizer );

            // The visual scale is the configured radius relative to a base of 4, so a radius of 6
            // gives a scale of 1.5.
            m_EffectScale = Singleton<ConfigLoader>.Instance.BoostConfig.ActiveConfig.MagnetRadius[Singleton<BoostDataManager>.Instance.PickupLevel( m_PickupType )] / BASE_MAGNET_RADIUS;
        }

        public override void UpdateBoost()
        {
            base.UpdateBoost();

            AttractNearbyPickups();
        }

        private void AttractNearbyPickups()
        {
            if( m_Collector != null )
            {
                var pickups = Physics2D.OverlapCircleAll( m_Collector.transform.position, PlayerCar.CurrentCarStats.BoostData.MagnetRadius );
                for( int i = 0; i != pickups.Length; i++ )
                {
                    var pickupComponent = pickups[i].GetComponent<Pickup>();
                    if( pickupComponent != null )
                    {
                        // Passing true as the magnet flag collects the pickup without adding
                        // boosts.
                        m_Collector.PickedUp( pickupComponent, true );
                    }
                }
            }
        }
    }
}
