/*
 * Produces a decaying camera shake as a position offset and a z-rotation offset, which
 * CameraShakeExtension reads and adds to the virtual camera. A BBDriftTimer is advanced on each
 * physics update from PhysicsUpdateController. Its update callback recomputes the offsets and its
 * done callback zeroes them. Start creates the timer and reads CamerasController.Config, so
 * StartShake must not be called before Start and the config must already be loaded. The positional
 * jitter comes from a Random derived from the scene's Random, or from seed 0 when no FlowManager
 * exists.
 */
using TelraTia.BBDrift.ExecutionOrder;
using TelraTia.BBDrift.Common;
using TelraTia.SeededRandom;
using UnityEngine;
using Random = TelraTia.SeededRandom.Random;

namespace TelraTia.BBDrift.GameScene.Cameras
{
    public class CameraShakeController : MonoBehaviour, ISeed, IPhysicsUpdate
    {
        private Quaternion m_OrientationOffset    = Quaternion.identity;
        public Quaternion   OrientationOffset       { get { return m_OrientationOffset; } }
        
        private Vector2    m_ShakeOffset       = Vector2.zero;
        public Vector2     ShakeOffset       { get { return m_ShakeOffset; } }

        [SerializeField]
        private GameScene  m_GameScene;

        public bool IsShaking { get { return m_ShakeTimer.IsStarted; } }

        private BBDriftTimer m_ShakeTimer;
        private float        m_IntensityMultiplier;

        private Random m_Random;

        private void Awake()
        {
            // Registering here is what makes OnPhysicsUpdate run. OnDestroy guards both the
            // locator and the controller because either may already be gone during teardown.
            InGameServiceLocator.Instance.GetService<PhysicsUpdateController>().RegisterBehaviour(this);
        }

        private void OnDestroy()
        {
            if (!InGameServiceLocator.IsInstanceNull)
            {
                PhysicsUpdateController physicsUpdateController =
                    InGameServiceLocator.Instance.GetService<PhysicsUpdateController>();

                if (physicsUpdateController != null)
                {
                    physicsUpdateController.UnregisterBehaviour(this);
                }
            }
        }

        private void Start()
        {
            m_ShakeTimer = new BBDriftTimer(CamerasController.Config.Data.DefaultShakeTime, true);
            // Timer callbacks do all the offset work. DoCameraShake runs on each tick and
            // EndCameraShake runs when the duration elapses.
            m_ShakeTimer.m_OnUpdate = DoCameraShake;
            m_ShakeTimer.m_OnDone   = EndCameraShake;

            if (FlowManager.IsInstanceNull)
            {
                m_Random = new Random(0);
            }
            else
            {
                SeedRandom(m_GameScene.Random);
            }
        }

        public void OnPhysicsUpdate()
        {
            if (m_ShakeTimer != null)
            {
                m_ShakeTimer.Update();
            }
        }

        /// <param name="intensity"> Positive value that will multiply the shake force. A value of 0 wont shake the camera.  </param> 
        /// <param name="time"> Time in seconds to shake the camera. A negative value will use the default shake time from the camera config.</param> 
        /// <returns> Returns false if the shake wasnt applied due to another longer/more intense shake happening at the moment.</returns>
        public bool StartShake(float intensity = 1, float time = -1)
        {
            // A shake already running is replaced only by one that ShouldOverrideCurrentShake
            // judges stronger or, at equal strength, longer.
            if (m_ShakeTimer.IsStarted && !ShouldOverrideCurrentShake(intensity, time))
            {
                return false;
            }

            m_IntensityMultiplier = intensity;

            if (time < 0)
            {
                time = CamerasController.Config.Data.DefaultShakeTime;
            }

            // Reset and then Start restart the timer from zero. Calling DoCameraShake right away
            // applies an offset this frame instead of waiting for the next physics tick.
            m_ShakeTimer.Reset();
            m_ShakeTimer.Start(time);

            DoCameraShake();

            return true;
        }

        public void StopShake()
        {
            EndCameraShake();
        }

        #region ISeed
        /// <summary>
        /// Called by GameScene randomizer
        /// </summary>
        public void SeedRandom(Random random)
        {
            m_Random = random.GetRandomInstance(this);
        }

        /// <summary>
        /// Called by GameScene randomizer
        /// </summary>
        public int GetSeedOffset()
        {
            // Returns 0, so the seed offset this component reports is always 0.
            return 0;
        }
        #endregion

        private void DoCameraShake()
        {
            Camera mainCamera             = CameraManager.Instance.MainCamera;
            // The shake decays linearly with timer progress. With intensity 2, progress 0.25 and
            // BaseShakeDistanceRatio 0.1, the distance is 2 × 0.75 × 0.1 = 0.15. The deltaTime ×
            // targetFrameRate factor equals 1 when a frame lasts exactly one target frame, for
            // example 1/60 × 60.
            float  shakeRatioToCompensate = 1 - m_ShakeTimer.Ratio;
            float  distanceToShake        = m_IntensityMultiplier * shakeRatioToCompensate * CamerasController.Config.Data.BaseShakeDistanceRatio;

            m_ShakeOffset = m_Random.insideUnitCircle 
                            * distanceToShake 
                            * Time.deltaTime * Application.targetFrameRate;

            // The angle scales with intensity, remaining ratio and the same frame factor. It is
            // applied as a rotation about the z axis, in degrees.
            float angleToShake = m_IntensityMultiplier * UnityEngine.Random.Range(-1f, 1f) * shakeRatioToCompensate
                * CamerasController.Config.Data.BaseShakeRotationAmount * Time.deltaTime * Application.targetFrameRate;

            m_OrientationOffset.eulerAngles = new Vector3(0, 0, angleToShake);
        }

        private void EndCameraShake()
        {
            m_ShakeOffset = Vector2.zero;

            m_OrientationOffset = Quaternion.identity;
        }

        /// <summary>
        /// Compares the current shake's remaining distance with the new shake's full distance. For
        /// example, intensity 2 at half progress gives 2 × 0.5 × d = d, and a new intensity of 1
        /// also gives d. When the two are approximately equal, the duration is compared with the
        /// timer's StartTime. Otherwise the larger distance wins.
        /// </summary>
        private bool ShouldOverrideCurrentShake(float newIntensity, float newDuration)
        {
            float shakeRatioToCompensate = 1 - m_ShakeTimer.Ratio;
            float currentDistanceToShake = m_IntensityMultiplier * shakeRatioToCompensate
                * CamerasController.Config.Data.BaseShakeDistanceRatio;

            float newDistanceToShake = newIntensity * CamerasController.Config.Data.BaseShakeDistanceRatio;

            if (Mathf.Approximately(currentDistanceToShake, newDistanceToShake))
            {
                return newDuration > m_ShakeTimer.StartTime;
            }

            return (newDistanceToShake > currentDistanceToShake);
        }
    }
}
