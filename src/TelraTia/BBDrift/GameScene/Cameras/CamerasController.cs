/*
 * Central camera hub for the game scene. OnAwake loads the static camera config that the shake and
 * zoom controllers read, wires the shake controller into every virtual camera's
 * CameraShakeExtension, and collects any zoom controllers. Priorities switch the active virtual
 * camera. Shake requests go to CameraShakeController, and car speed or lock requests fan out to
 * every zoom controller. World shifts are mirrored into the main camera and each framing
 * transposer so framing stays continuous.
 */
using System.Collections.Generic;
using Cinemachine;
using UnityEngine;
using TelraTia.BBDrift.ExecutionOrder;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Common;

namespace TelraTia.BBDrift.GameScene.Cameras
{
    public class CamerasController : MonoBehaviour, IOrderableExecution
    {
        /// <summary>
        /// The selected camera gets the higher priority, so Cinemachine's brain treats it as the
        /// live camera and blends to it.
        /// </summary>
        private const int DEACTIVATED_CAMERA_PRIORITY = 10;
        private const int ACTIVATED_CAMERA_PRIORITY   = 11;

        /// <summary>
        /// Static and created in OnAwake. CameraShakeController.Start and
        /// CameraZoomController.Update dereference it, so those components need OnAwake to have run
        /// first.
        /// </summary>
        public static CameraConfigs Config { get; private set; }

        [System.Serializable]
        public struct GameCamera
        {
            public eCameraType m_CameraType;
            public CinemachineVirtualCamera m_VirtualCamera;
        }

        // Virtual cameras
        [Header("Virtual Cameras")]
        [SerializeField]
        private List<GameCamera> m_Cameras;
        private GameCamera m_CurrentGameCamera;

        // Controllers
        [Header("Controllers")]
        [SerializeField]
        private CameraShakeController m_CameraShakeController;
        [SerializeField]
        private CinemachineBlenderSettings m_CameraBlends;
        private CinemachineBrain           m_CinemachineBrain;

        private List<CameraZoomController> m_ZoomControllers;

        // Aux
        private Camera m_Camera;

        // Props
        public bool IsShaking { get { return m_CameraShakeController.IsShaking; } }
        public bool IsEnabled { get { return enabled; } }
        public string Name    { get { return name; } }

        public GameCamera CurrentGameCamera { get { return m_CurrentGameCamera; } }

        /// <summary>
        /// Shortcut to the virtual camera component in the current game camera
        /// </summary>
        public CinemachineVirtualCamera CurrentVirtualCamera { get { return m_CurrentGameCamera.m_VirtualCamera; } }

        public CameraShakeController CameraShakeController
        {
            get { return m_CameraShakeController;}
        }

        #region Callables
        public void OnAwake()
        {
            Config = ScriptableObject.CreateInstance<CameraConfigs>();
            Config.Load();
            m_CinemachineBrain = CameraManager.Instance
                                              .MainCamera
                                              .GetComponent<CinemachineBrain>();
            if (m_CameraBlends != null)
            {
                // Custom blends replace the brain's own only when some are assigned in the
                // inspector.
                m_CinemachineBrain.m_CustomBlends = m_CameraBlends;
            }

            m_ZoomControllers = new List<CameraZoomController>();
            for (int i = 0; i != m_Cameras.Count; i++)
            {
                // Each listed camera is expected to carry a CameraShakeExtension, because the
                // result is used without a null check. Zoom controllers are optional and collected
                // only when present.
                m_Cameras[i].m_VirtualCamera.GetComponent<CameraShakeExtension>().AssignController(m_CameraShakeController);
                var cameraZoomController = m_Cameras[i].m_VirtualCamera.GetComponent<CameraZoomController>();
                if (cameraZoomController != null)
                {
                    m_ZoomControllers.Add(cameraZoomController);
                }
            }
        }

        public void OnStart() { }

        public void OnUpdate() { }

        public void OnLateUpdate() { }

        public void OnFixedUpdate() { }

        public void OnLateFixedUpdate() { }

        public void OnPhysicsUpdate() { }

        public void OnLatePhysicsUpdate() { }
        #endregion

        public void SwitchCamera(eCameraType cameraType)
        {
            for (int i = 0; i != m_Cameras.Count; i++)
            {
                m_Cameras[i].m_VirtualCamera.Priority = DEACTIVATED_CAMERA_PRIORITY;
            }

            // Every camera is lowered first, so exactly the matching entry ends up raised. The
            // brain's world-up is then taken from that camera's transform.
            var virtualCamera = m_Cameras.Find((x) => { return x.m_CameraType == cameraType; });

            virtualCamera.m_VirtualCamera.Priority = ACTIVATED_CAMERA_PRIORITY;
            m_CinemachineBrain.m_WorldUpOverride   = virtualCamera.m_VirtualCamera.transform;

            m_CurrentGameCamera = virtualCamera;
        }

        public void Shake(float intensity, float time)
        {
            m_CameraShakeController.StartShake(intensity, time);
        }
        
        public void ShakeByDamage(float damage, float time)
        {
            m_CameraShakeController.StartShake(LookUpDamageToShake(damage), time);
        }
        
        public float LookUpDamageToShake(float damage)
        {
            // Converts damage into a percentage of the player car's maximum health. Keys are
            // scanned in list order, and the first key the percentage does not exceed selects the
            // shake. For example, 25 damage against 100 health is 25%; with keys 10, 30 and 60,
            // that picks the value stored for 30. A percentage above every key gets the first
            // key's value.
            float percentage = (damage / InGameServiceLocator.Instance.GetService<PlayerCar>().Health.MaxHealth) * 100;

            for (int i = 0; i < Config.PercentToShake.Count; i++)
            {
                if (percentage < Config.PercentToShakeKeys[i] || Mathf.Approximately(percentage,Config.PercentToShakeKeys[i]))
                {
                    return Config.PercentToShake[Config.PercentToShakeKeys[i]];
                }
            }

            return  Config.PercentToShake[Config.PercentToShakeKeys[0]]; //fisrt/mininum shake

        }
        
        
        public void StopShake()
        {
            m_CameraShakeController.StopShake();
        }

        public void SetVelocity(Vector2 velocity)
        {
            float currentMagnitude = velocity.magnitude;
            float loweLimit        = Config.Data.MinCarSpeedForZoom;
            float upperLimit       = Config.Data.MaxCarSpeedForZoom;

            // Maps speed into 0..1 between the configured limits, then into a zoom ratio. For
            // example, with limits 5 and 25, a speed of 15 gives (15 − 5) / 20 = 0.5, which is
            // halfway between MinZoomRatio and MaxZoomRatio. Speeds outside the limits clamp to
            // the ends.
            float speedDistanceFactor = Mathf.Clamp01((currentMagnitude - loweLimit) / (upperLimit - loweLimit));
            speedDistanceFactor       = Mathf.Lerp(Config.Data.MinZoomRatio, Config.Data.MaxZoomRatio, speedDistanceFactor);

            for (int i = 0; i != m_ZoomControllers.Count; i++)
            {
                m_ZoomControllers[i].ChangeOrthographicSize(speedDistanceFactor);
            }
        }
        
        public void LockOrthographicSize(float baseMultiplier)
        {
            for (int i = 0; i != m_ZoomControllers.Count; i++)
            {
                m_ZoomControllers[i].LockOrthographicSize(baseMultiplier);
            }
        }

        public void UnlockOrthographicSize()
        {
            for (int i = 0; i != m_ZoomControllers.Count; i++)
            {
                m_ZoomControllers[i].UnlockOrthographicSize();
            }
        }

        public void EnableZoomLerping(bool enabled)
        {
            for (int i = 0; i != m_ZoomControllers.Count; i++)
            {
                m_ZoomControllers[i].EnableLerping(enabled);
            }
        }

        public void OnWorldShifted(Vector3 amount)
        {
            // The main camera and each transposer's stored previous position and tracked point
            // move by the same amount as the world. This keeps the offsets between them unchanged,
            // so damping sees no jump.
            CameraManager.Instance.MainCamera.transform.position += amount;

            Vector3 mainCameraPos = CameraManager.Instance.MainCamera.transform.position;

            foreach (GameCamera camera in m_Cameras)
            {
                CinemachineFramingTransposer transposer = camera.m_VirtualCamera
                                                                .GetCinemachineComponent<CinemachineFramingTransposer>();

                transposer.PreviousCameraPosition += amount;
                transposer.TrackedPoint            += amount;
            }

            // Refreshes the current camera's state with a zero delta time right away, so the
            // shifted positions apply before the next frame.
            CurrentVirtualCamera.UpdateCameraState(Vector3.up, 0);
        }

        /// @return x = left, y = right, z = up, w = down
        public Vector4 GetScreenEdges()
        {
            // The main camera is looked up on first use and cached.
            if (m_Camera == null)
            {
                m_Camera = CameraManager.Instance.MainCamera;
            }

            // An orthographic camera's size is its half-height, and half-width is size × aspect.
            // Size 10, aspect 0.5 at the origin gives left −5, right 5, up 10 and down −10.
            return new Vector4
            {
                x = m_Camera.transform.position.x - m_Camera.orthographicSize * m_Camera.aspect,
                y = m_Camera.transform.position.x + m_Camera.orthographicSize * m_Camera.aspect,
                z = m_Camera.transform.position.y + m_Camera.orthographicSize,
                w = m_Camera.transform.position.y - m_Camera.orthographicSize
            };
        }
    }
}
