/*
 * A pickup that bursts into several smaller pickups of one type and then hides itself. The amount
 * range comes from the bundle drop rates in the config. Each spawned pickup gets a fountain
 * animation with a random direction, duration, scale and distance. A raycast against
 * indestructible walls shortens that distance so the pickup lands against a wall, or keeps it at
 * the spawn point when the landing point fails a direction check.
 */
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.GameModes;
using TelraTia.BBDrift.GameScene;
using System;
using Unity.Collections;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    public class ObjectClusterPickup : Pickup
    {
        private const string RAY_HIT_LAYER = "IndestructibleWall";

        [SerializeField]
        private CarUtilities.ePickup m_ObjectDropped;

        [SerializeField]
        private float m_AnimationDurationMin = 0.4f;

        [SerializeField]
        private float m_AnimationDurationMax = 0.6f;

        [SerializeField]
        private int m_ObjectAmountMin = 4;

        [SerializeField]
        private int m_ObjectAmountMax = 6;

        [Tooltip("The scale up amount is used to simulate the object moving up away from the spawner object.\nThis is the minimum value it can scale up to.")]
        [SerializeField]
        private float m_ScaleUpMin = 1.1f;

        [Tooltip("The scale up amount is used to simulate the object moving up away from the spawner object.\nThis is the maximum value it can scale up to.")]
        [SerializeField]
        private float m_ScaleUpMax = 1.2f;

        [SerializeField]
        private float m_DistanceFromSpawnerMin = 1;

        [SerializeField]
        private float m_DistanceFromSpawnerMax = 2;

        private int m_RandomObjectAmount;

        /// <summary>
        /// Runs in the editor to keep the ranges usable: minimums are raised to valid floors, and
        /// any maximum below its minimum is pushed above it.
        /// </summary>
        private void OnValidate()
        {
            // this is a weird way of validation but I do not want these to be X Range slider values, they are rarely used andkinda silly
            if( m_ScaleUpMin < 1 )
            {
                m_ScaleUpMin = 1;
            }

            // A scale maximum of 1 or less becomes 1.1, so the pickup always scales above its
            // resting size.
            if( m_ScaleUpMax <= 1 )
            {
                m_ScaleUpMax = 1.1f;
            }

            if( m_ScaleUpMax < m_ScaleUpMin )
            {
                m_ScaleUpMax = m_ScaleUpMin + 0.2f;
                Debug.Log( "Scale up max was less then scale up min. Value changed to " + m_ScaleUpMax );
            }

            if( m_DistanceFromSpawnerMin <= 0 )
            {
                m_DistanceFromSpawnerMin = MIN_VELOCITY_TRANSFER;
            }

            if( m_DistanceFromSpawnerMax <= 0 )
            {
                m_DistanceFromSpawnerMax = 0.2f;
            }

            if( m_DistanceFromSpawnerMax < m_DistanceFromSpawnerMin )
            {
                m_DistanceFromSpawnerMax = m_DistanceFromSpawnerMin + MIN_VELOCITY_TRANSFER;
                Debug.Log( "Distance from spawner max was less then distance from spawner min. Value changed to " + m_DistanceFromSpawnerMax );
            }

            if( m_ObjectAmountMin < 0 )
            {
                m_ObjectAmountMin = 0;
            }

            if( m_ObjectAmountMax <= 0 )
            {
                m_ObjectAmountMax = 1;
            }

            if( m_ObjectAmountMax < m_ObjectAmountMin )
            {
                m_ObjectAmountMax = m_ObjectAmountMin + 1;
                Debug.Log( "Object amount max was less then object amount min. Value changed to " + m_ObjectAmountMax );
            }

            if( m_AnimationDurationMin <= 0 )
            {
                m_AnimationDurationMin = 0.4f;
            }

            if( m_AnimationDurationMax <= 0 )
            {
                m_AnimationDurationMax = 0.6f;
            }

            if( m_AnimationDurationMax < m_AnimationDurationMin )
            {
                m_AnimationDurationMax = m_AnimationDurationMin + MIN_VELOCITY_TRANSFER;
                Debug.Log( "Animation speed max was less then animation speed min. Value changed to " + m_AnimationDurationMax );
            }
        }

        protected override void InternalInit()
        {
            base.InternalInit();

            // get the amounts from config
            foreach( var bundle in Singleton<PickupsDataManager>.Instance.PickupsConfigData.BundleDropRates )
            {
                // The first matching non-null bundle replaces the serialized range. If nothing
                // matches, the inspector values stay.
                if( bundle != null && bundle.PickupEnumType == m_ObjectDropped )
                {
                    m_ObjectAmountMax = bundle.Max;
                    m_ObjectAmountMin = bundle.Min;
                    break;
                }
            }
        }

        public override void Initialize( ColorizeController colorizer, eGameModeStateId segmentState = null)
        {
            base.Initialize( colorizer );

            // Draws the count for this burst from the configured range, using the seeded random
            // source.
            m_RandomObjectAmount = m_Random.Range( m_ObjectAmountMin, m_ObjectAmountMax );

            for( int pickupCounter = 0; pickupCounter < m_RandomObjectAmount; pickupCounter++ )
            {
                var pickup = SpawnPickup( m_ObjectDropped );
                var fountainEffect = pickup.gameObject.AddComponent<FountainEffect>();

                // A random point in the unit circle, once normalized, gives a unit direction.
                var randomCircle = m_Random.insideUnitCircle.normalized;
                var duration = m_Random.Range( m_AnimationDurationMin, m_AnimationDurationMax );
                var scaleUpAmount = m_Random.Range( m_ScaleUpMin, m_ScaleUpMax );
                float distanceFromSpawner = m_Random.Range( m_DistanceFromSpawnerMin, m_DistanceFromSpawnerMax );

                // Only the first hit is used later. The ray reaches one collider size past the
                // chosen distance, so a wall just beyond the landing point is still found.
                RaycastHit2D[] hits = new RaycastHit2D[5];
                Debug.DrawRay( transform.position, randomCircle * distanceFromSpawner, Color.red, 10 );
                var hitCount = Physics2D.RaycastNonAlloc( transform.position, randomCircle, hits, distanceFromSpawner + pickup.Collider().bounds.size.magnitude, LayerMask.GetMask( RAY_HIT_LAYER ) );
                if( hitCount > 0 )
                {
                    var rayDirection = -randomCircle;
                    // get the edge of bounds
                    var extentSizes = pickup.Collider().bounds.size * 0.5f;
                    // For each axis, this is how far to step back along the reversed ray to move
                    // the pickup's half extent off the hit point, and the larger value is used.
                    // Example: a half size of 0.5 by 0.5 with direction (0.6, 0.8) gives 0.83 and
                    // 0.625, so 0.83 is kept.
                    var rayDirectionAbs = new Vector2(Mathf.Abs( extentSizes.x / rayDirection.x ), Mathf.Abs( extentSizes.y / rayDirection.y ));
                    float maxMagnitude = rayDirectionAbs.x > rayDirectionAbs.y ? rayDirectionAbs.x : rayDirectionAbs.y;
                    var vectorToHit = rayDirection * maxMagnitude;
                    // The pickup is placed that far back from the hit point, toward the spawner.
                    var edgePoint = vectorToHit + hits[0].point;
                    var checkVector = (edgePoint - ( Vector2 )transform.position).normalized;

                    // If the adjusted point no longer lies in the original direction from the
                    // spawner, for example when the wall is closer than the pickup's size, the
                    // pickup stays at the spawner.
                    if( checkVector != randomCircle )
                    {
                        distanceFromSpawner = 0;
                    }
                    else
                    {
                        distanceFromSpawner = (edgePoint - ( Vector2 )transform.position).magnitude;
                    }
                }

                fountainEffect.Initialize( duration, scaleUpAmount, distanceFromSpawner, randomCircle );
            }

            // The cluster hides itself once all its pickups have been spawned.
            gameObject.SetActive( false );
        }
    }   
}
