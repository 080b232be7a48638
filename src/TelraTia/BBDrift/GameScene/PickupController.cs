/*
 * Tracks pickups in two lists and unloads those that fall below the camera. Each physics update,
 * it releases every out-of-segment pickup whose y is below the bottom of the main camera's view
 * back to the road object pool, unless the pickup is flagged to stay. OnAwake must run before any
 * other call, because it creates both lists and caches the camera and the pool.
 */
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.ExecutionOrder;
using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    public class PickupController : MonoBehaviour, IOrderableExecution
    {
        public List<Pickup> NotInSegmentPickups { get; private set; }
        public List<Pickup> OnScreenPickups { get; private set; }

        private Camera m_MainCamera;
        private RoadObjectPool m_RoadObjectPool;

        #region Execution
        public bool IsEnabled { get { return enabled; } }

        public string Name { get { return name; } }
        #endregion
        #region ExecutionOrder
        public void OnAwake()
        {
            NotInSegmentPickups = new List<Pickup>();
            OnScreenPickups = new List<Pickup>();

            m_MainCamera = CameraManager.Instance.MainCamera;
            m_RoadObjectPool = InGameServiceLocator.Instance.GetService<RoadObjectPool>();
        }

        public void OnStart()
        {

        }

        public void OnUpdate()
        {

        }

        public void OnLateUpdate()
        {

        }

        public void OnPhysicsUpdate()
        {
            // For an orthographic camera, the lower edge of the view is its y minus
            // orthographicSize. A camera at y 20 with size 8 gives 12.
            float bottomOfScreenY = (m_MainCamera.transform.position.y - m_MainCamera.orthographicSize);

            // Removal waits for a second loop, because removing items inside the counted loop
            // would shift later items and break the != Count test.
            List<Pickup> unloadedPickups = new List<Pickup>();

            for ( int pickupCounter = 0; pickupCounter != NotInSegmentPickups.Count; pickupCounter++)
            {
                if( NotInSegmentPickups[pickupCounter].transform.position.y < bottomOfScreenY
                    && !NotInSegmentPickups[pickupCounter].DoNoUnloadWithSegment )
                {
                    m_RoadObjectPool.ReleasePickup( NotInSegmentPickups[pickupCounter].ID, NotInSegmentPickups[pickupCounter] );
                    unloadedPickups.Add( NotInSegmentPickups[pickupCounter] );
                }
            }

            // remove all unloaded from list
            for ( int unloadCounter = 0; unloadCounter != unloadedPickups.Count; unloadCounter++)
            {
                NotInSegmentPickups.Remove( unloadedPickups[unloadCounter] );
            }
        }

        public void OnLateFixedUpdate()
        {

        }

        public void OnLatePhysicsUpdate()
        {

        }

        public void OnFixedUpdate()
        {

        }
        #endregion
    }
}
