/*
 * Moves the player car each physics step and reports the resulting movement. The camera mover
 * climbs at the vertical speed, eased along an animation curve after a speed change. While a
 * finger is down, the rigidbody velocity is set to chase the touched viewport point, kept inside
 * mandatory and optional bounds. The late physics step tilts the car toward its sideways velocity
 * and feeds tire marks. Unity collision callbacks go to CollisionMediator, which calls back into
 * the ICollisionHandler methods, where an attacking rammer sets a horizontal impulse that
 * UpdateImpulse applies and decays. OnStart sets the camera, robot offset and curve duration that
 * the physics step reads.
 */
using Cinemachine;
using TelraTia.BBDrift.ExecutionOrder;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Enemy;
using TelraTia.BBDrift.GameScene.Cameras;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    public class PlayerMovementController : MonoBehaviour, IOrderableExecution, ICollisionHandler
    {
        /// <summary>
        /// Cap on how fast RotateCar turns the car toward its target tilt.
        /// </summary>
        public const float MAX_DEGREES_PER_SECOND = 400f;
        /// <summary>
        /// Horizontal speed at which the tilt reaches MAX_ANGLE; a velocity x of 22.5 gives a tilt
        /// of 22.5 degrees.
        /// </summary>
        public const float MAX_ANGLE_DISTANCE = 45f;
        public const float MAX_ANGLE = 45f;
        /// <summary>
        /// Relative horizontal speed at which the no-damage ram impulse reaches full strength.
        /// </summary>
        public const float PLAYER_VELOCITY_X_FOR_MAX_IMPULSE = 100f;

        public const float CAR_BASE_VERTICAL_SPEED = 15f;
        public const float ROBOT_VERTICAL_SPEED = 7f;

        /// <summary>
        /// Catch-up gains multiply the distance to the goal to give a velocity; the slower one
        /// applies while the movement-mode transition timer runs.
        /// </summary>
        private const float CATCH_UP_SPEED = 15f;
        private const float TRANSITION_CATCH_UP_SPEED = 8f;
        private const float FORWARD_VELOCITY_THRESHOLD = 0.2f;

		[SerializeField] private ViewportTouchHandler m_TouchHandler;
		[SerializeField] private Rigidbody2D m_Rigidbody;
        [SerializeField] private Transform m_CameraMover;
        [SerializeField] private CarContext m_CarContext;
        [SerializeField] private CamerasController m_CamerasController;
        [SerializeField] private TireTracks m_TireTracks;
        [SerializeField] private AnimationCurve m_SpeedLerpToMaxCurve;
        [SerializeField] private LaneTrackingCarComponent m_PickALaneCarComponent;

        /// <summary>
        /// Multiplied by the screen DPI in OnStart to form m_RobotModeOffset, which ApplyVelocity
        /// adds to the world-space goal when vertical movement is allowed.
        /// </summary>
        private readonly Vector2 OFFSET_ROBOT_MODE = new Vector2(0f, 0.0125f);
        /// <summary>
        /// Viewport bounds that RestrictPosition applies last, so the finger target can never leave
        /// them.
        /// </summary>
        private readonly Vector2 MANDATORY_CLAMP_MIN = new Vector2(0f, 0.025f);
        private readonly Vector2 MANDATORY_CLAMP_MAX = new Vector2(1f, 0.95f);
        /// <summary>
        /// Fraction of the allowed height, from its bottom, over which the robot offset blends in,
        /// and the fraction of that offset applied backwards at the very bottom.
        /// </summary>
        private readonly float BOTTOM_EDGE_HEIGHT_PERCENTAGE = 0.05f;
        private readonly float BOTTOM_EDGE_BACKWARDS_OFFSET = 0.05f;

        /// <summary>
        /// Overwritten in OnStart with the time of the speed curve's last key.
        /// </summary>
        private float m_SpeedLerpDuration = 1f;
        private float m_StartLerpSpeed;
        private BBDriftTimer m_SpeedLerpTimer = new BBDriftTimer(0f, true);

        /// <summary>
        /// Restarted whenever AllowVerticalMovement changes; while it runs, ApplyVelocity uses
        /// TRANSITION_CATCH_UP_SPEED.
        /// </summary>
        private Timer m_TransitionTimer = new BBDriftTimer(0.75f, true);

        /// <summary>
        /// The first SetToCar call only clears this flag and skips the speed lerp.
        /// </summary>
        private bool m_IsStartingPiece = true;
        private bool m_AllowVerticalMovement;

        /// <summary>
        /// Upper bound on the magnitude of the velocity set by ApplyVelocity.
        /// </summary>
        private float MAX_MOVEMENT_DELTA = 100f;

        private float m_VerticalSpeed = CAR_BASE_VERTICAL_SPEED;

        private Camera m_MainCamera;

        private bool m_IsPaused = false;

        /// <summary>
        /// Per-second limits on how far the robot vertical offset may move up or down.
        /// </summary>
        [SerializeField] private float m_MaxOffsetMovementSpeedUp = 3f;
        [SerializeField] private float m_MaxOffsetMovementSpeedDown = 6f;
        private Vector2 m_RobotModeOffset;

        /// <summary>
        /// The setter restarts the transition timer only on a real change, so assigning the same
        /// value again does not extend the slower catch-up.
        /// </summary>
        public bool AllowVerticalMovement
        {
            get
            {
                return m_AllowVerticalMovement;
            }
            set
            {
                if (m_AllowVerticalMovement != value)
                {
                    m_TransitionTimer.Restart();
                }
                m_AllowVerticalMovement = value;
            }
        }
        public Transform CameraMover { get { return m_CameraMover; } }
        public Rect? RestrictionZoneViewport { get; set; }

        /// <summary>
        /// Robot mode always reads ROBOT_VERTICAL_SPEED. Writes are dropped while IsHoldingSpeed is
        /// true, which ForceVerticalSpeed sets.
        /// </summary>
        public float VerticalSpeed
        {
            get
            {
                if (m_CarContext != null && m_CarContext.IsRobot)
                {
                    return ROBOT_VERTICAL_SPEED;
                }
                return m_VerticalSpeed;
            }
            set
            {
                if (!IsHoldingSpeed)
                {
                    m_VerticalSpeed = value;
                }
            }
        }
        /// <summary>
        /// Returns the stored speed even in robot mode, unlike VerticalSpeed.
        /// </summary>
        public float CurrentCarSpeed
        {
            get { return m_VerticalSpeed; }
        }
        public bool IsHoldingSpeed { get { return m_IsHoldingSpeed; } set { m_IsHoldingSpeed = value; } }

        public float HorizontalSpeed { get; private set; }
        public float? MinWorldSpaceHorizontalClamp { get; set; }
        public float? MaxWorldSpaceHorizontalClamp { get; set; }
		public TireTracks TireTracks { get { return m_TireTracks; } }

		public bool IsEnabled { get { return enabled; } }
		public string Name { get { return gameObject.name; } }
		public float Angle { get { return Vector2.Angle(m_Rigidbody.velocity, transform.up); } }
		public Vector2 Velocity { get { return m_Rigidbody.velocity; } }
		public bool ControlBlocked { get; set; }
		public Vector2? CurrentViewportPosition { get { return m_TouchHandler.CurrentViewportPosition; } }
        public bool FollowFinger { get { return m_FollowFinger; } set { m_FollowFinger = value; } }
        public bool IgnoreTimeScale { get; set; }
        /// <summary>
        /// Cinemachine's ScreenY counts from the top and viewport y from the bottom, so a ScreenY
        /// of 0.7 gives 0.3. Before a transposer is cached it falls back to the screen centre.
        /// </summary>
        public float CinemachineViewportPosition 
        {
            get 
            {
                if(m_CurrentCinemachineTransposer == null)
                {
                    return 0.5f;
                }
                return 1f - m_CurrentCinemachineTransposer.m_ScreenY; 
            }
        }

        private bool m_FollowFinger = true;

        private bool m_IsHoldingSpeed = false;

        private CinemachineFramingTransposer m_CurrentCinemachineTransposer;
        private float m_PreviousVerticalOffset;

        public void OnStart()
        {
            // Cleared first so the VerticalSpeed setter below is not ignored.
            m_IsHoldingSpeed = false;
            VerticalSpeed = PlayerCarsDataManager.Instance.CarSpeeds.Min;
            m_MainCamera = CameraManager.Instance.MainCamera;

            m_RobotModeOffset = OFFSET_ROBOT_MODE * HardwareUtilities.ScreenDPI();

            // The physics step multiplies the timer ratio by this, so the whole curve is
            // traversed.
            m_SpeedLerpDuration = m_SpeedLerpToMaxCurve.keys[m_SpeedLerpToMaxCurve.length - 1].time;
        }

        public void OnAwake()
        {
            // Nothing here.
        }

        public void OnLateUpdate()
        {
            // Nothing here.
        }

        public void OnFixedUpdate()
        {
            // Nothing here.
        }

        public void OnUpdate()
        {
            // Timers advance here; the physics step only reads them.
            m_TransitionTimer.Update();
            if (m_SpeedLerpTimer != null) { m_SpeedLerpTimer.Update(); }
        }

        public void OnPhysicsUpdate()
        {
            // Recaches the framing transposer whenever the active virtual camera changes. This
            // runs before the pause check, so CinemachineViewportPosition stays current while
            // paused.
            if(m_CurrentCinemachineTransposer == null || m_CurrentCinemachineTransposer.VirtualCamera != m_CamerasController.CurrentVirtualCamera) 
            {
                m_CurrentCinemachineTransposer = m_CamerasController.CurrentVirtualCamera.GetCinemachineComponent<CinemachineFramingTransposer>();
            }

            if (m_IsPaused || ControlBlocked || Time.deltaTime <= Mathf.Epsilon)
            {
                return;
            }

            if (m_SpeedLerpTimer.IsStarted)
            {
                // Speed is start plus the curve value times the gap to the target; with a start of
                // 7, a target of 15 and a curve value of 0.5, the camera moves at 11.
                float curveValue = m_SpeedLerpToMaxCurve.Evaluate(m_SpeedLerpTimer.Ratio * m_SpeedLerpDuration);
                float speedDifference = curveValue * (VerticalSpeed - m_StartLerpSpeed);
                float currentSpeed = m_StartLerpSpeed + speedDifference;
                m_CameraMover.transform.position += Vector3.up * currentSpeed * Time.deltaTime;
            }
            else
            {
                m_CameraMover.transform.position += Vector3.up * VerticalSpeed * Time.deltaTime;
            }

            // Without an active touch, or with FollowFinger off, the velocity set on an earlier
            // step is left as is.
            if (m_TouchHandler.CurrentViewportPosition != null && m_FollowFinger)
            {
				MoveCarUnderFinger(m_TouchHandler.CurrentViewportPosition.Value);
			}

			// Runs after ApplyVelocity so the impulse cancel test sees this step's
			// HorizontalSpeed.
			UpdateImpulse();
            m_PickALaneCarComponent.FixedUpdateTimeInLane();
        }

        public void OnLateFixedUpdate()
        {
            //Do nothing
        }

        public void OnLatePhysicsUpdate()
        {
            // Tilts from the rigidbody's actual velocity, which includes forces such as the ram
            // impulse.
            RotateCar(m_Rigidbody.velocity);

            if (Time.deltaTime > 0f)
            {
                // Tire marks are turned off in robot mode.
                m_TireTracks.ShowTireMarks(m_Rigidbody.velocity, Angle, !m_CarContext.IsRobot);
            }
        }

		#region Collision Handling
        private void OnCollisionEnter2D(Collision2D collision)
        {
            CollisionMediator.Instance.AddCollisionEnter2D(collision);
        }

        private void OnCollisionStay2D(Collision2D collision)
        {
            CollisionMediator.Instance.AddCollisionStay2D(collision);
        }

        private void OnCollisionExit2D(Collision2D collision)
        {
            CollisionMediator.Instance.AddCollisionExit2D(collision);
        }

        /// <summary>
        /// The trigger callback only supplies the other collider, so the car's current collider is
        /// passed alongside it.
        /// </summary>
        private void OnTriggerEnter2D(Collider2D collider)
        {
            CollisionMediator.Instance.AddTriggerEnter2D(m_CarContext.CurrentCollider, collider);
        }

        private void OnTriggerStay2D(Collider2D collider)
        {
            CollisionMediator.Instance.AddTriggerStay2D(m_CarContext.CurrentCollider, collider);
        }

        private void OnTriggerExit2D(Collider2D collider)
        {
            CollisionMediator.Instance.AddTriggerExit2D(m_CarContext.CurrentCollider, collider);
        }
        #endregion

        public void Initialize(Vector2[] tireTrackPositions)
        {
            m_Rigidbody.transform.position = new Vector3(m_Rigidbody.transform.position.x, m_Rigidbody.transform.position.y, -5f);
            m_TireTracks.Initialize(tireTrackPositions);
        }

        /// <summary>
        /// Turns off vertical movement, which restarts the transition timer if it was on. After the
        /// first call, it eases speed from ROBOT_VERTICAL_SPEED back to VerticalSpeed when forced
        /// or when the car is not idle.
        /// </summary>
        public void SetToCar(bool forceLerpSpeed = false)
        {
            AllowVerticalMovement = false;
            if (!m_IsStartingPiece)
            {
                if (forceLerpSpeed || (m_CarContext != null && m_CarContext.CurrentState.StateId != CarContext.eCarStates.CAR_IDLE.ToString()))
                {
                    m_StartLerpSpeed = ROBOT_VERTICAL_SPEED;
                    m_SpeedLerpTimer.Start(m_SpeedLerpDuration);
                }
            }
            else
            {
                m_IsStartingPiece = false;
            }
        }

        /// <summary>
        /// Captures the current speed as the lerp start before overwriting it. Holding then blocks
        /// the VerticalSpeed setter until IsHoldingSpeed is cleared.
        /// </summary>
        public void ForceVerticalSpeed(float speed)
        {
            m_IsHoldingSpeed = true;
            m_StartLerpSpeed = VerticalSpeed;
            m_VerticalSpeed = speed;
            m_SpeedLerpTimer.Start(m_SpeedLerpDuration);
        }

        public void RestrictZoneAroundEdge(Vector2 offsetPercentageFromScreenEdge)
        {
			// The x component sets both the left and right insets, and y sets the top and bottom.
			RestrictZoneAroundEdge(offsetPercentageFromScreenEdge.x, offsetPercentageFromScreenEdge.x, offsetPercentageFromScreenEdge.y, offsetPercentageFromScreenEdge.y);
        }

		public void RestrictZoneAroundEdge(float leftOffset, float rightOffset, float upOffset, float downOffset)
		{
			// Insets of 0.1 left and right and 0.2 top and bottom give a viewport rect spanning x
			// 0.1 to 0.9 and y 0.2 to 0.8.
			RestrictionZoneViewport = Rect.MinMaxRect(leftOffset, downOffset, 1f - rightOffset, 1f - upOffset);
		}

		public void Pause()
        {
            m_IsPaused = true;
            // Velocity and impulse are zeroed so the car does not drift when unpaused.
            m_Rigidbody.velocity = Vector2.zero;
            m_Impulse = Vector2.zero;
        }

        public void UnPause()
        {
            m_IsPaused = false;
        }

        public void OnPlayerRevived()
        {
            // Places the car at the screen centre, shifted by the framing offset. With ScreenY 0.7
            // and orthographic size 10, it moves down 0.2 × 20 = 4 world units.
            Vector2 center = CarUtilities.ViewportToWorldPoint(m_MainCamera, m_CamerasController, Vector2.one * 0.5f);
            if(m_CurrentCinemachineTransposer != null)
            {
                center.y -= (m_CurrentCinemachineTransposer.m_ScreenY - 0.5f) *  CameraManager.Instance.MainCamera.orthographicSize * 2f;
            }
            m_Rigidbody.transform.position = new Vector3(center.x, center.y, m_Rigidbody.transform.position.z);
            UnPause();
        }

		/// <summary>
		/// Starts from the mandatory viewport clamp in world space. The optional world clamps can
		/// only narrow it, never widen it.
		/// </summary>
		public MinMaxFloat GetHorizontalLimits()
		{
			Vector2 min = CarUtilities.ViewportToWorldPoint(m_MainCamera, m_CamerasController, MANDATORY_CLAMP_MIN);
			Vector2 max = CarUtilities.ViewportToWorldPoint(m_MainCamera, m_CamerasController, MANDATORY_CLAMP_MAX);
			MinMaxFloat horizontalLimits = new MinMaxFloat(min.x, max.x);

			if (MinWorldSpaceHorizontalClamp.HasValue)
			{
				if (MinWorldSpaceHorizontalClamp.Value > horizontalLimits.Min)
				{
					horizontalLimits.Min = MinWorldSpaceHorizontalClamp.Value;
				}
			}

			if (MaxWorldSpaceHorizontalClamp.HasValue)
			{
				if (MaxWorldSpaceHorizontalClamp.Value < horizontalLimits.Max)
				{
					horizontalLimits.Max = MaxWorldSpaceHorizontalClamp.Value;
				}
			}

			return horizontalLimits;
		}

        public void SetPlayerDepth(float depth)
        {
            m_Rigidbody.transform.position = new Vector3(m_Rigidbody.transform.position.x, m_Rigidbody.transform.position.y, depth);
        }

        public bool IsPlayerWithinBounds(Vector2 viewportPos)
        {
            // Without vertical movement, only points below the camera's framing line count as
            // within bounds.
            if(!AllowVerticalMovement)
            {
                //if the camera is not allowed to move, the player can at most reach the camera middle ground
                return viewportPos.y < CinemachineViewportPosition;
            }
            return true;
        }

        #region ICollisionHandler Implementation

		public CollisionMediator.eColliderType ColliderType()
		{
			return CollisionMediator.eColliderType.PLAYER_CAR;
		}

		public Collider2D Collider()
		{
            return m_CarContext.CurrentCollider;
        }

		public GameObject GameObject()
		{
			return gameObject;
		}

		/// <summary>
		/// An attacking rammer pushes the player away from its own position with 2000 times its
		/// mass and deals its damage. Mathf.Sign returns 1 at zero, so a dead-centre hit pushes
		/// right.
		/// </summary>
		public void DoCollisionEnter(ICollisionHandler other, Collision2D collisionInfo)
        {
            if (other.ColliderType() == CollisionMediator.eColliderType.ENEMY_CAR && other is EnemyRammer enemyRammer)
            {
                if (enemyRammer.State == EnemyRammer.eAttackState.ATTACKING)
                {
                    float sign = Mathf.Sign(m_Rigidbody.transform.position.x - other.Collider().attachedRigidbody.transform.position.x);
                    m_Impulse.x = sign * 2000f * other.Collider().attachedRigidbody.mass;
                    CarUtilities.GetHealthComponent(Collider()).Hit(enemyRammer.DamageToPlayer);
                }
            }
        }

		/// <summary>
		/// Scales the push by relative horizontal speed and directs it against the player's own
		/// movement direction. With HorizontalSpeed 50 and a rammer moving at −10, the relative
		/// speed is 60, the scale is 0.6 and the impulse is 1200 times the rammer mass before the
		/// mass ratio is applied.
		/// </summary>
		public void DoCollisionEnterNoDamage(ICollisionHandler other, Collision2D collisionInfo)
        {
            if (other.ColliderType() == CollisionMediator.eColliderType.ENEMY_CAR && other is EnemyRammer enemyRammer)
            {
                if (enemyRammer.State == EnemyRammer.eAttackState.ATTACKING)
                {
                    float sign = Mathf.Sign(HorizontalSpeed);
                    float relativeSpeed = HorizontalSpeed - enemyRammer.Velocity.x;
                    float speedImpulseScale = Mathf.Clamp01(Mathf.Abs(relativeSpeed) / PLAYER_VELOCITY_X_FOR_MAX_IMPULSE);
                    float impulse = sign * speedImpulseScale * 2000f * other.Collider().attachedRigidbody.mass;
                    m_Impulse.x = -impulse * other.Collider().attachedRigidbody.mass / m_Rigidbody.mass;
                }
            }
        }

		public void DoCollisionStay(ICollisionHandler other, Collision2D collisionInfo)
        {
            // Do nothing.
        }

		public void DoCollisionStayNoDamage(ICollisionHandler other, Collision2D collisionInfo)
        {
            // Do nothing.
        }

		public void DoCollisionExit(ICollisionHandler other, Collision2D collisionInfo)
        {
            // Do nothing.
        }

		public void DoCollisionExitNoDamage(ICollisionHandler other, Collision2D collisionInfo)
        {
            // Do nothing.
        }

		public void DoTriggerEnter(ICollisionHandler other)
        {
            // Do nothing.
        }

		public void DoTriggerEnterNoDamage(ICollisionHandler other)
        {
            // Do nothing.
        }

		public void DoTriggerStay(ICollisionHandler other)
        {
            // Do nothing.
        }

		public void DoTriggerStayNoDamage(ICollisionHandler other)
        {
            // Do nothing.
        }

		public void DoTriggerExit(ICollisionHandler other)
        {
            // Do nothing.
        }

		public void DoTriggerExitNoDamage(ICollisionHandler other)
        {
			// Do nothing.
        }
		#endregion

		/// <summary>
		/// Sets the velocity toward the restricted target. It then reports to the car context the
		/// viewport displacement that one unit of that world velocity would cause.
		/// </summary>
		private void MoveCarUnderFinger(Vector2 viewportPosition)
		{
			Vector2 worldVelocity = ApplyVelocity(RestrictPosition(viewportPosition));
			m_CarContext.SetViewportVelocity(CalculateViewportDelta(transform.position, ((Vector2)transform.position) + worldVelocity));
		}

		/// <summary>
		/// The y value is locked to the framing line first, then the optional zone is applied. The
		/// mandatory clamps go last, so they always win.
		/// </summary>
		private Vector2 RestrictPosition(Vector2 viewportPosition)
        {
            if(!AllowVerticalMovement) { viewportPosition.y = CinemachineViewportPosition; }
			if (RestrictionZoneViewport != null)
			{
				Vector2 minRestriction = new Vector2(RestrictionZoneViewport.Value.xMin, RestrictionZoneViewport.Value.yMin);
				Vector2 maxRestriction = new Vector2(RestrictionZoneViewport.Value.xMax, RestrictionZoneViewport.Value.yMax);

				viewportPosition.x = Mathf.Clamp(viewportPosition.x, minRestriction.x, maxRestriction.x);
				viewportPosition.y = Mathf.Clamp(viewportPosition.y, minRestriction.y, maxRestriction.y);
			}
			viewportPosition.x = Mathf.Clamp(viewportPosition.x, MANDATORY_CLAMP_MIN.x, MANDATORY_CLAMP_MAX.x);
			viewportPosition.y = Mathf.Clamp(viewportPosition.y, MANDATORY_CLAMP_MIN.y, MANDATORY_CLAMP_MAX.y);

			return viewportPosition;
		}

		/// <summary>
		/// Acts as a proportional follower: velocity is the gain times the distance to the goal,
		/// capped at MAX_MOVEMENT_DELTA. With gain 15, a distance of 2 gives 30, while a distance
		/// of 10 gives 150, capped to 100.
		/// </summary>
		private Vector2 ApplyVelocity(Vector2 viewportPosition)
		{
            float catchUpSpeed = CATCH_UP_SPEED;

            if (m_TransitionTimer.IsStarted && !m_TransitionTimer.IsDone)
            {
                catchUpSpeed = TRANSITION_CATCH_UP_SPEED;
            }

            Vector2 goal = CarUtilities.ViewportToWorldPoint(m_MainCamera, m_CamerasController, viewportPosition);
            // A null world clamp means no bound on that side.
            goal.x = Mathf.Clamp(goal.x, MinWorldSpaceHorizontalClamp == null ? float.MinValue : MinWorldSpaceHorizontalClamp.Value, MaxWorldSpaceHorizontalClamp == null ? float.MaxValue : MaxWorldSpaceHorizontalClamp.Value);
            
			if (AllowVerticalMovement)
			{
                float roboModeHeightValue;
                float minRatioForHeight;
                if (RestrictionZoneViewport != null)
                {
                    roboModeHeightValue = RestrictionZoneViewport.Value.height * BOTTOM_EDGE_HEIGHT_PERCENTAGE;
                    minRatioForHeight = RestrictionZoneViewport.Value.yMin;
                }
                else
                {
                    roboModeHeightValue = (MANDATORY_CLAMP_MAX.y - MANDATORY_CLAMP_MIN.y) * BOTTOM_EDGE_HEIGHT_PERCENTAGE;
                    minRatioForHeight = MANDATORY_CLAMP_MIN.y;
                }
                // Near the bottom of the allowed height the offset blends from slightly backward
                // to full. With the mandatory clamps the band is 0.925 × 0.05 = 0.04625, so the
                // full offset applies from a viewport y of about 0.071 upward.
                float currentRobotRatio = Mathf.Clamp01((viewportPosition.y - minRatioForHeight) / roboModeHeightValue);
                Vector2 currentHeightOffset = Vector2.Lerp(-m_RobotModeOffset * BOTTOM_EDGE_BACKWARDS_OFFSET, m_RobotModeOffset, currentRobotRatio);

                bool goingUp = currentHeightOffset.y > m_PreviousVerticalOffset;
                float deltaPermited = (goingUp ? m_MaxOffsetMovementSpeedUp : m_MaxOffsetMovementSpeedDown) * Time.deltaTime;
                // Rate-limits the vertical offset change; at 60 frames per second with an up limit
                // of 3, it moves at most 0.05 per frame.
                currentHeightOffset.y = Mathf.Clamp(currentHeightOffset.y, m_PreviousVerticalOffset - deltaPermited, m_PreviousVerticalOffset + deltaPermited);

                goal += currentHeightOffset;

                m_PreviousVerticalOffset = currentHeightOffset.y;
            }
            

			Vector2 delta = catchUpSpeed * (goal - m_Rigidbody.position);

			float angle = Mathf.Min(delta.magnitude, MAX_MOVEMENT_DELTA);
			delta = delta.normalized * angle;

            // With IgnoreTimeScale, dividing by timeScale keeps the real-time speed unchanged; a
            // timeScale of 0.5 doubles the velocity.
            m_Rigidbody.velocity = IgnoreTimeScale && Time.timeScale > 0f ? (delta / Time.timeScale) : delta;

            // Stores the velocity before the time-scale correction; UpdateImpulse and the
            // no-damage ram response read it.
            HorizontalSpeed = delta.x;

			return delta;
		}

		private Vector2 CalculateViewportDelta(Vector2 previousWorldPosition, Vector2 newWorldPosition)
		{
			return CarUtilities.WorldToViewportPoint(m_MainCamera, m_CamerasController, newWorldPosition) -
				CarUtilities.WorldToViewportPoint(m_MainCamera, m_CamerasController, previousWorldPosition);
		}

		/// <summary>
		/// The tilt grows with horizontal speed, and Lerp clamps anything beyond MAX_ANGLE_DISTANCE
		/// to the full 45 degrees. Moving right gives a negative z angle. With vertical movement
		/// allowed the target is 0, so the car straightens.
		/// </summary>
		private void RotateCar(Vector2 deltaMovement)
        {
            float rotationAmount = 0f;
            if (deltaMovement.sqrMagnitude > 0f && !AllowVerticalMovement)
            {
                rotationAmount = Mathf.Abs(deltaMovement.x) / MAX_ANGLE_DISTANCE;
            }

            float zetaAngle = Mathf.Lerp(0f, MAX_ANGLE, rotationAmount) * -Mathf.Sign(deltaMovement.x);

            Vector3 euler = transform.eulerAngles;
            euler.z = Mathf.MoveTowardsAngle(euler.z, zetaAngle, MAX_DEGREES_PER_SECOND * Time.deltaTime);
            transform.eulerAngles = euler;
        }

        private Vector2 m_Impulse;
        private void UpdateImpulse()
        {
            // Drops the impulse once the player's own horizontal movement already runs the same
            // way.
            if (m_Impulse.x != 0f && m_Impulse.x * HorizontalSpeed > 0f)
            {
                m_Impulse.x = 0f;
            }

            m_Rigidbody.AddForce(m_Impulse, ForceMode2D.Force);
            // Decays the impulse to 2% per second of game time; at a delta of 0.02 each step keeps
            // about 92.5%.
            m_Impulse *= Mathf.Pow(0.02f, Time.deltaTime);
        }
    }
}
