/*
 * Runs a drone enemy through a fixed sequence of attack phases once the player drives past a point
 * below it. The drone drops in from above, slides to its lane, shows a warning, fires, then flies
 * off. Each phase lasts the time the player car takes to cover a set share of the trigger
 * distance. Tween callbacks chain the moving phases, while the timed phases are stepped from the
 * physics update. Every physics update also shifts the stored intro, target and outro positions by
 * the camera's vertical movement, so the drone holds its place on screen while the road scrolls.
 */
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.ExecutionOrder;
using TelraTia.BBDrift.GameScene;
using DG.Tweening;
using DG.Tweening.Core;
using UnityEngine;

namespace TelraTia.BBDrift.Enemy.Drone
{
    public class Drone : GameEntity, IPhysicsUpdate
    {
        /// <summary>
        /// Keys under which the trigger distance and phase ratios are written to and read from the
        /// entity's Data store.
        /// </summary>
        internal static class SerializationKeys
        {
            public const string TRIGGER_DISTANCE = "Drone_TriggerDistance";
            public const string INTRO_RATIO = "Drone_IntroRatio";
            public const string MOVE_TO_RATIO = "Drone_MoveToRatio";
            public const string WARNING_RATIO = "Drone_WarningRatio";
            public const string FIRING_RATIO = "Drone_FiringRatio";
            public const string OUTRO_RATIO = "Drone_OutroRatio";
        }

        /// <summary>
        /// UpdateState only handles WAIT_FOR_TRIGGER, WARNING and FIRING. INTRO, MOVING_TO_POSITION
        /// and OUTRO advance through tween completion callbacks.
        /// </summary>
        public enum eDroneState
        {
            WAIT_FOR_TRIGGER,
            INTRO,
            MOVING_TO_POSITION,
            WARNING,
            FIRING,
            OUTRO,
            OFF
        }

        /// <summary>
        /// Height in the viewport, from 0 at the bottom to 1 at the top, where the drone hovers
        /// while it warns and fires.
        /// </summary>
        private const float DRONE_SCREEN_POSITION_RATIO = 0.8f;

        [Header("Drone")]
        [SerializeField] private AlriLix m_ChargingSprite = null;
        [SerializeField] private LaneWarning m_LaneWarning = null;
        [SerializeField] private FiringComponent m_FiringComponent = null;
        [SerializeField] private BaseFiringComponent.FiringData m_FiringData;
        [SerializeField] private bool m_OverrideFiringTime = false;
        [SerializeField] private bool m_ReleaseOnDone = false;

        [Header("Trigger Distance Ratios")]
        [SerializeField] private float m_TriggerDistance = 0.0f;
        [Space]
        [SerializeField, Range(0.0f, 1.0f)] private float m_IntroRatio = 0.15f;
        [SerializeField, Range(0.0f, 1.0f)] private float m_MoveToPositionRatio = 0.25f;
        [SerializeField, Range(0.0f, 1.0f)] private float m_WarningRatio = 0.5f;
        [SerializeField, Range(0.0f, 1.0f)] private float m_FiringRatio = 0.0f;
        [SerializeField, Range(0.0f, 1.0f)] private float m_OutroRatio = 0.2f;

        [SerializeField] private AudioClip m_IdleStartSFX = null;
        [SerializeField] private AudioClip m_IdleLoopSFX = null;
        [SerializeField] private AudioClip m_IdleEndSFX = null;
        [SerializeField] private AudioClip m_WarningSFX = null;

        private Transform m_CameraMover = null;
        private Vector3 m_PreviousCameraMoverPosition = Vector3.zero;

        private Vector3 m_TriggerPosition = Vector3.zero;
        private bool m_IsTriggerOnScreen = false;

        private Vector3 m_TargetPosition = Vector3.zero;
        private Vector3 m_IntroPosition = Vector3.zero;
        private Vector3 m_OutroPosition = Vector3.zero;

        /// <summary>
        /// The intro starts this far above its hover point, and the outro ends this far above the
        /// target.
        /// </summary>
        private static readonly Vector3 OFFSCREEN_OFFSET = new Vector3(0, 5, 0);

        private eDroneState m_State = eDroneState.OFF;
        private BBDriftTimer m_Timer = new BBDriftTimer(0.0f, true);

        private bool m_LoadedEntityData = false;

        private PhysicsUpdateController m_PhysicsUpdater = null;
        private bool m_PhysicsRegistered = false;

        /// <summary>
        /// Vertical distance the camera mover has travelled since the last physics update, or 0
        /// when there is no camera mover.
        /// </summary>
        private float MoveDelta
        {
            get { return m_CameraMover != null ? m_CameraMover.position.y - m_PreviousCameraMoverPosition.y : 0.0f; }
        }

        protected override void Awake()
        {
            base.Awake();

            m_PhysicsUpdater = InGameServiceLocator.Instance.GetService<PhysicsUpdateController>();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Unregisters only if InternalInit registered it and OnRemoved has not already undone
            // that.
            if (m_PhysicsUpdater != null && m_PhysicsRegistered)
            {
                m_PhysicsUpdater.UnregisterBehaviour(this);
            }
        }

        public void OnPhysicsUpdate()
        {
            // Physics updates can arrive before InternalInit has set up the camera mover and
            // state.
            if (!m_IsInitialized)
            {
                return;
            }

            // Positions are shifted before the state runs, so hovering and tweening in this update
            // use positions that match the current camera.
            UpdateTargetScreenPosition();
            UpdateState();
        }

        public override void SaveEntityData()
        {
            base.SaveEntityData();

            Data[SerializationKeys.TRIGGER_DISTANCE] = m_TriggerDistance;
            Data[SerializationKeys.INTRO_RATIO] = m_IntroRatio;
            Data[SerializationKeys.MOVE_TO_RATIO] = m_MoveToPositionRatio;
            Data[SerializationKeys.WARNING_RATIO] = m_WarningRatio;
            Data[SerializationKeys.FIRING_RATIO] = m_FiringRatio;
            Data[SerializationKeys.OUTRO_RATIO] = m_OutroRatio;
        }

        public override void LoadEntityData()
        {
            base.LoadEntityData();

            // A key with no stored value reads as 0 through GetFloatData.
            m_TriggerDistance = GetFloatData(SerializationKeys.TRIGGER_DISTANCE);
            m_IntroRatio = GetFloatData(SerializationKeys.INTRO_RATIO);
            m_MoveToPositionRatio = GetFloatData(SerializationKeys.MOVE_TO_RATIO);
            m_WarningRatio = GetFloatData(SerializationKeys.WARNING_RATIO);
            m_FiringRatio = GetFloatData(SerializationKeys.FIRING_RATIO);
            m_OutroRatio = GetFloatData(SerializationKeys.OUTRO_RATIO);

            m_LoadedEntityData = true;
        }

        public override void OnRemoved()
        {
            base.OnRemoved();

            // Clearing the flag lets InternalInit register again when this entity is reused.
            if (m_PhysicsRegistered)
            {
                m_PhysicsUpdater.UnregisterBehaviour(this);
                m_PhysicsRegistered = false;
            }
        }

        protected override void InternalInit()
        {
            base.InternalInit();

            // Starts with default firing data. The configured data is applied in OnWarningDone,
            // just before firing.
            m_FiringComponent.Init(default(BaseFiringComponent.FiringData));

            m_CameraMover = PlayerCar.MovementController.CameraMover;
            // Sets the baseline so the first MoveDelta measures only movement after
            // initialisation.
            m_PreviousCameraMoverPosition = m_CameraMover.position;

            m_ChargingSprite.Alpha = 0;
            m_LaneWarning.Deactivate(true);

            gameObject.SetActive(true);
            m_State = eDroneState.WAIT_FOR_TRIGGER;

            // The flag keeps a repeated InternalInit from registering this drone twice.
            if (!m_PhysicsRegistered)
            {
                m_PhysicsUpdater.RegisterBehaviour(this);
                m_PhysicsRegistered = true;
            }
        }

        private void UpdateTargetScreenPosition()
        {
            // The tweens lerp between these stored positions, so moving them with the camera keeps
            // each in-flight tween pinned to the same screen height.
            float deltaDistance = MoveDelta;

            m_TargetPosition.y += deltaDistance;
            m_IntroPosition.y += deltaDistance;
            m_OutroPosition.y += deltaDistance;

            if (m_CameraMover != null)
            {
                m_PreviousCameraMoverPosition = m_CameraMover.position;
            }
        }

        private void UpdateState()
        {
            switch (m_State)
            {
                case eDroneState.WAIT_FOR_TRIGGER:
                    UpdateWaitForTrigger();
                    break;
                case eDroneState.WARNING:
                    UpdateWarning();
                    break;
                case eDroneState.FIRING:
                    UpdateFiring();
                    break;
            }
        }

        private void UpdateWaitForTrigger()
        {
            m_TriggerPosition = transform.position;
            // The trigger point is m_TriggerDistance below the drone; with a distance of 0 it is
            // the drone's own position.
            m_TriggerPosition.y -= m_TriggerDistance;

            float viewportY = CameraManager.Instance.MainCamera.WorldToViewportPoint(m_TriggerPosition).y;
            // The trigger counts only while it is within the vertical bounds of the main camera's
            // view.
            m_IsTriggerOnScreen = 0.0f <= viewportY && viewportY <= 1.0f;

            if (m_IsTriggerOnScreen)
            {
                // Fires once the player's car is above the trigger point. The state change makes
                // this check run only once per initialisation.
                if (PlayerCar.transform.position.y > m_TriggerPosition.y)
                {
                    // The loop key is unique per instance, and OnOutroReached stops the loop with
                    // the same key.
                    AudioManager.Instance.PlayLoopingSFX(GetType().Name + GetInstanceID(), m_IdleStartSFX, m_IdleLoopSFX, m_IdleEndSFX);

                    m_State = eDroneState.INTRO;

                    // SetupPositions must run before the tween starts, because the intro tween
                    // lerps from m_IntroPosition.
                    SetupPositions();

                    // For example, a trigger distance of 20, a ratio of 0.15 and a vertical speed
                    // of 10 give an intro of 20 * 0.15 / 10 = 0.3 seconds.
                    float introDuration = ConvertDistanceRatioToTime(m_TriggerDistance, m_IntroRatio);
                    MoveTo(MoveToIntroPosition, introDuration, Ease.OutQuad, OnReachedIntroPosition);
                }
            }
        }

        private void SetupPositions()
        {
            m_TargetPosition = transform.position;
            // The target keeps the drone's current x and z, and takes the world y at 80% of
            // viewport height.
            m_TargetPosition.y = CameraManager.Instance.MainCamera.ViewportToWorldPoint(Vector3.one * DRONE_SCREEN_POSITION_RATIO).y;

            m_IntroPosition = m_TargetPosition;
            // The intro drops in at x = 0, and the next phase slides sideways from there to the
            // drone's x.
            m_IntroPosition.x = 0.0f;

            m_OutroPosition = m_TargetPosition + OFFSCREEN_OFFSET;
        }

        private void MoveToIntroPosition(float ratio)
        {
            transform.position = Vector3.Lerp(m_IntroPosition + OFFSCREEN_OFFSET, m_IntroPosition, ratio);
        }

        private void OnReachedIntroPosition()
        {
            // Snaps to the exact end point before the next phase begins.
            MoveToIntroPosition(1.0f);

            m_State = eDroneState.MOVING_TO_POSITION;

            float moveDuration = ConvertDistanceRatioToTime(m_TriggerDistance, m_MoveToPositionRatio);
            MoveTo(MoveToTargetPosition, moveDuration, Ease.InOutQuad, OnReachedTargetPosition);
        }

        private void MoveToTargetPosition(float ratio)
        {
            transform.position = Vector3.Lerp(m_IntroPosition, m_TargetPosition, ratio);
        }

        private void OnReachedTargetPosition()
        {
            MoveToTargetPosition(1.0f);

            AudioManager.Instance.PlaySFXClamped(m_WarningSFX, 0.1f);

            m_State = eDroneState.WARNING;

            float warningDuration = ConvertDistanceRatioToTime(m_TriggerDistance, m_WarningRatio);
            // The timer calls OnWarningDone when the warning duration runs out.
            m_Timer.m_OnDone = OnWarningDone;
            m_Timer.Start(warningDuration);

            m_LaneWarning.Activate(false);
        }

        private void UpdateWarning()
        {
            m_Timer.Update();

            // The charging sprite fades in from 0 to fully opaque over the warning.
            m_ChargingSprite.Alpha = m_Timer.Ratio;

            // Only y is forced to the camera-tracked target. The current x and z are copied back
            // so nothing else pulls the drone sideways.
            m_TargetPosition.x = transform.position.x;
            m_TargetPosition.z = transform.position.z;
            transform.position = m_TargetPosition;
        }

        private void OnWarningDone()
        {
            // The callback is cleared before the timer is given OnFiringDone, so the warning
            // handler cannot run again.
            m_Timer.m_OnDone = null;

            m_LaneWarning.Deactivate(false);

            m_State = eDroneState.FIRING;

            float firingDuration = ConvertDistanceRatioToTime(m_TriggerDistance, m_FiringRatio);

            // When the override is set, the projectile lifetime matches the firing phase duration.
            if (m_OverrideFiringTime)
            {
                m_FiringData.MaxLifetime = firingDuration;
            }

            m_FiringComponent.SetFiringData(m_FiringData);
            m_FiringComponent.ForceFire();

            m_Timer.m_OnDone = OnFiringDone;
            m_Timer.Start(firingDuration);
        }

        private void UpdateFiring()
        {
            m_Timer.Update();

            m_TargetPosition.x = transform.position.x;
            m_TargetPosition.z = transform.position.z;
            transform.position = m_TargetPosition;
        }

        private void OnFiringDone()
        {
            m_State = eDroneState.OUTRO;

            float outroDuration = ConvertDistanceRatioToTime(m_TriggerDistance, m_OutroRatio);
            MoveTo(MoveToOutroPosition, outroDuration, Ease.Linear, OnOutroReached);
        }

        private void MoveToOutroPosition(float ratio)
        {
            // The charging sprite fades out as the drone leaves.
            m_ChargingSprite.Alpha = 1.0f - ratio;
            transform.position = Vector3.Lerp(m_TargetPosition, m_OutroPosition, ratio);
        }

        private void OnOutroReached()
        {
            AudioManager.Instance.StopLoopingSFX(GetType().Name + GetInstanceID());

            MoveToOutroPosition(1.0f);

            m_State = eDroneState.OFF;

            gameObject.SetActive(false);

            // OnRemoved unregisters from physics updates before the drone goes back to the pool.
            if (m_ReleaseOnDone)
            {
                OnRemoved();
                InGameServiceLocator.Instance.GetService<RoadObjectPool>().ReleaseEntity(ID, this);
            }
        }

        /// <summary>
        /// Tweens a value from 0 to 1 over the duration with the given ease, and passes it to
        /// moveUpdate as the lerp ratio. onDone runs when the tween completes, if one is given.
        /// </summary>
        private void MoveTo(DOSetter<float> moveUpdate, float duration, Ease ease, TweenCallback onDone = null)
        {
            Tween tween = DOTween.To(moveUpdate, 0.0f, 1.0f, duration);
            tween.SetEase(ease);

            if (onDone != null)
            {
                tween.onComplete = onDone;
            }
        }

        /// <summary>
        /// Converts a share of a distance into the time the player car needs to cover it at its
        /// vertical speed. Returns 0 when there is no player car.
        /// </summary>
        private float ConvertDistanceRatioToTime(float totalDistance, float distanceRatio)
        {
            if (PlayerCar != null)
            {
                return totalDistance * distanceRatio / PlayerCar.VerticalSpeed;
            }
            
            return 0.0f;
        }

        /// <summary>
        /// Returns 0 for a key with no value. A stored value must be a boxed float for the cast to
        /// succeed.
        /// </summary>
        private float GetFloatData(string key)
        {
            if (Data[key] != null)
            {
                return (float)Data[key];
            }
            
            return 0;
        }
    }
}
