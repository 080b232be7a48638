using System;
using System.Collections.Generic;
using Cinemachine;
using DG.Tweening;
using UnityEngine;
using TelraTia.SeededRandom;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameScene.Cameras;
using Random = TelraTia.SeededRandom.Random;

namespace TelraTia.BBDrift.GameScene
{
	/// <summary>
	/// A Class that handles the movement of the helicopter,
	/// acts as a custom character controller.
	/// </summary>
	public class HeliMovementController : Observer,
		ISeed,
		ExecutionOrder.IPhysicsUpdate
	{
		/// <summary>
		/// These must match the anchor table's 7 columns and 3 rows.
		/// </summary>
		private const int NUMBER_OF_LANES = 7;
		private const int NUMBER_OF_HEIGHT_POSITIONS = 3;

		public const float HELI_SCREEN_HEIGHT_AVAILABLE_RATIO = 0.15f; // The available ratio where the Helicopter can move along the Y Axis.
		public const float HELI_SCREEN_POSITION_TOP_BUFFER = 0.2f;

		private const float ROAD_WIDTH_PADDING = 0.25f;	// Used as an offset to make the heli move towards the center
															// away from the edges of the screen.

		private const float IDLE_MOVEMENT_RADIUS = 1.5f;
		private const float IDLE_MOVEMENT_DURATION = 1.2f;

		public const float ROTOR_ROTATION_SPEED = 3.0f;

		public Action<eMovementType> OnMoveDone;
		public Action OnNextPositionSet;

		[SerializeField]
		protected FlyingBossAnimationHandler m_AnimationHandler;

		[SerializeField]
		protected Transform m_Rotor;

		protected Random m_Random;
		protected eMovementType m_CurrentMovementType;
		protected eMovementType m_NextMovementType;

		private readonly float ROAD_WIDTH = 17.5f;	// The width of the road in world units.

		private readonly float Z_DEPTH = -36f;					// The Z Axis postion of the Heli.
		private readonly float X_MOVEMENT_DIRECTION_THRESHOLD = 2.25f;  // The absolute value the displacement has to be in order to apply movement direction.
		/// <summary>
		/// Index is NUMBER_OF_LANES * height + lane, with lane 0..6 and height 0..2. Row 0 is y =
		/// 1, row 1 is y = 0 and row 2 is y = -1. For example, lane 4 at height 1 gives index 11,
		/// which is (0.33, 0). Out-of-range values throw.
		/// </summary>
		private readonly List<Vector3> HELI_SCREEN_ANCHORS = new List<Vector3>
		{
			new Vector3( -1f,  1f, 0 ),
			new Vector3( -0.66f, 1f, 0 ),
			new Vector3( -0.33f, 1f, 0 ),
			new Vector3( 0, 1f, 0f ),
			new Vector3( 0.33f, 1f, 0f ),
			new Vector3( 0.66f, 1f, 0f ),
			new Vector3( 1,    1f, 0f ),

			new Vector3( -1f,  0, 0 ),
			new Vector3( -0.66f, 0, 0 ),
			new Vector3( -0.33f, 0, 0 ),
			new Vector3(  0,   0, 0 ),
			new Vector3(  0.33f, 0, 0 ),
			new Vector3(  0.66f, 0, 0 ),
			new Vector3( 1,    0, 0 ),

			new Vector3( -1f, -1f, 0 ),
			new Vector3( -0.66f, -1f, 0 ),
			new Vector3( -0.33f, -1f, 0 ),
			new Vector3(  0,  -1f, 0 ),
			new Vector3(  0.33f, -1f, 0 ),
			new Vector3(  0.66f, -1f, 0 ),
			new Vector3( 1,   -1f, 0 )
		}; // The possible x and y positions the heli will theoretically snap to.

		[SerializeField]
		protected bool m_IsHelicopter = true;

		private readonly Vector3 RUN_AWAY_SCREEN_ANCHOR = new Vector3( 0, 10, 0 ); // Used for the "Run Away" phase.

		private float m_MovementDuration = 2.5f;    // The time it takes to reach the target position.

		private Vector3 m_ViewportPosition = Vector3.zero;		// The viewport position returned from the Camera.WorldToViewport.
		private Vector3 m_CurrentScreenAnchor = Vector3.zero;	// The current screen anchor.
		private Vector3 m_PreviousCameraMoverPosition = Vector3.zero; // The previous position of the CameraMover.
		private Vector3 m_RotorCurrentRotation = Vector3.zero;  // The rotation of the Rotor.
		private Vector3 m_InitializedUpDirection = Vector3.up;  // The initial UP direction of the Helicopter.

		private Camera m_Camera;
		private Transform m_CameraMover;
		private Rigidbody2D m_Rigidbody;
		private CamerasController m_CameraController;
		private CinemachineFramingTransposer m_Transposer;
		private CinemachineVirtualCamera m_CurrentVirtualCam;

		private float m_HalfBattlefieldWidth;          // Half the width of the battlefield.
		private float m_HalfBattleFieldHeight;         // Half the height of the battlefield.
		private float m_BattleFieldCenterHeight;       // The height used to represent the middle point along the Y Axis 
		                                               // of the usuable area of the screen by the Heli.

		private Vector3 m_TargetPosition;			   // The position the Heli will try to reach.
		private Vector3 m_MovementStartPosition;	   // The position when the movement started.

		private bool m_IsIdle;                         // Flag for when the Heli is in idle mode.
		private bool m_AngleTowardsTarget;             // Flag for making the Heli face the direction it's moving.

		private float m_StartTime;					   // The time the movement started.
		private float m_XMovementDirection;			   // -1 if moving to the left, 1 if moving to the right, zero if stationary / angled.
		private float m_Ratio;						   // How far in the journey the Heli is. 

		private int m_CurrentLane;					   // The current lane the Heli's in.
		private Transform m_TargetToMove;              // The transform the Heli will try to move towards.

		private bool m_IsInitialized;				   // Flag for both Camera and Manager initialized.
		private bool m_HasData;						   // Flag for if the Heli has any data passed to it.
		private int m_IdleWanderCount;                 // The number of idle moves it has already done.

		private float m_CurrentOrthographicSize;       // The current orthographic size.

		private Ease m_CurrentEaseType = Ease.Linear;

		private float m_OverrideScreenHeightAvailableRatio = -1;
		private float m_OVerrideTopScreenBuffer = -1;

		/// <summary>
		/// The center of the screen not considering the z component.
		/// </summary>
		public Vector3 ScreenCenter => RemoveZComponent( m_CameraMover.position );

		/// <summary>
		/// How close in world space units the heli can get to the
		/// top of the battlefield.
		/// </summary>
		private float TopScreenBuffer
		{
			get
			{
				// Overrides apply only when positive, so -1 means no override.
				if( m_OVerrideTopScreenBuffer > 0 )
				{
					return m_OVerrideTopScreenBuffer;
				}

				return HELI_SCREEN_POSITION_TOP_BUFFER;
			}
		}

		/// <summary>
		/// The original available Screen Height the Helicopter can operate in.
		/// </summary>
		private float ScreenHeightAvailableRatio
		{
			get
			{
				if( m_OverrideScreenHeightAvailableRatio > 0 )
				{
					return m_OverrideScreenHeightAvailableRatio;
				}

				return HELI_SCREEN_HEIGHT_AVAILABLE_RATIO;
			}
		}

		/// <summary>
		/// Half the width of the battlefield in world space units.
		/// </summary>
		public float HalfBattlefieldWidth => m_HalfBattlefieldWidth;

		/// <summary>
		/// Get the size of the Screen in world space units along the X Axis.
		/// </summary>
		public float ScreenSizeX => m_CurrentOrthographicSize * m_Camera.aspect * 2;

		/// <summary>
		/// Get the size of the Screen in world space units along the Y Axis.
		/// </summary>
		public float ScreenSizeY => m_CurrentOrthographicSize * 2;

		/// <summary>
		/// The initial offset the Heli will start from the cameramover transform
		/// when moving from the "Intro" mode.
		/// </summary>
		private Vector3 IntroStartPosition => Vector3.up * ScreenSizeY;

		/// <summary>
		/// Get the Camera Y Offset Position in World Space Units.
		/// </summary>
		public float CameraYOffset
		{
			get
			{
				if( m_Transposer != null )
				{
					// Example: ScreenY 0.6 and orthographic size 10 give (0.1) * 20 = 2 world
					// units.
					return ( m_Transposer.m_ScreenY - 0.5f ) * m_CurrentOrthographicSize * 2;
				}

				return 0f;
			}
		}

		public float CurrentMovementRatio => m_Ratio;

		protected void Awake()
		{
			ExecutionOrder.PhysicsUpdateController physicsControl = InGameServiceLocator.Instance.GetService<ExecutionOrder.PhysicsUpdateController>();
			// Registration is what makes OnPhysicsUpdate run at all.
			physicsControl.RegisterBehaviour( this );
		}
		protected override void OnDestroy()
		{
			base.OnDestroy();

			// The locator may be destroyed before this object at teardown.
			if( !InGameServiceLocator.IsInstanceNull )
			{
				ExecutionOrder.PhysicsUpdateController physicsControl = InGameServiceLocator.Instance.GetService<ExecutionOrder.PhysicsUpdateController>();
				if( physicsControl != null )
				{
					physicsControl.UnregisterBehaviour( this );
				}
			}
		}

		/// <summary>
		/// OnUpdate but for forces and movement.
		/// </summary>
		public void OnPhysicsUpdate()
		{
			// The rotor spins even before Init, but movement waits for it.
			if( m_IsInitialized )
			{
				UpdatePositions();

				if( m_HasData )
				{
					// If the heli is in idle mode, the random wanderer.
					if( m_IsIdle )
					{
						Idle();
					}
					else // Otherwise just normal movement.
					{
						Move();
					}
				}
			}

			// Runs even when uninitialized or without data, so the rotor never stops.
			RotateRotor();
		}

		/// <summary>
		/// Initialize the Helicopter Movement Controller.
		/// </summary>
		/// <param name="cameraMover">The CameraMover Transform.</param>
		/// <param name="cameraController">The CamerasController.</param>
		public void Init(
			Transform cameraMover,
			CamerasController cameraController,
			WorldShifter shifter = null )
		{
			// Removing first keeps repeated Init calls from subscribing twice.
			if( shifter != null )
			{
				shifter.OnWorldShifted -= OnWorldShift;
				shifter.OnWorldShifted += OnWorldShift;
			}

			m_CameraMover = cameraMover;
			m_CameraController = cameraController;
			m_Rigidbody = GetComponent<Rigidbody2D>();

			m_ViewportPosition.z = Z_DEPTH;

			m_Camera = CameraManager.Instance.MainCamera;
			m_PreviousCameraMoverPosition = m_CameraMover.position;
			m_MovementStartPosition = transform.position;
			m_InitializedUpDirection = transform.up;

			// Init clears any earlier overrides.
			m_OverrideScreenHeightAvailableRatio = -1;
			m_OVerrideTopScreenBuffer = -1;

			UpdateScreenSize();

			m_AnimationHandler.Init( m_IsHelicopter );
			m_AnimationHandler.PlayIdle();

			m_IsInitialized = true;
		}

		/// <summary>
		/// Set which kind of movement to do.
		/// </summary>
		/// <param name="type">The type of Movement desired, i.e Idle, GotoRandomLocation, GotoLanePosition...</param>
		/// <param name="lane">The target lane position along the X Axis of the screen(Optional).</param>
		/// <param name="height">The target lane position along the Y Axis of the screen(Optional).</param>
		/// <param name="duration">The time it takes to reach the target position.</param>
		/// <param name="easeType">The type of easing to apply to the movement.</param>
		public void SetMovement( eMovementType type, int lane = 0, int height = 0, float duration = 2.5f, Ease easeType = Ease.Linear )
		{
			// Unset is mapped to Linear so EaseManager always gets a concrete ease.
			if( easeType == Ease.Unset )
			{
				easeType = Ease.Linear;
			}

			m_CurrentEaseType = easeType;
			m_TargetToMove = null;
			m_AngleTowardsTarget = false;
			// Restores the facing that an angled A-to-B move may have changed.
			transform.up = m_InitializedUpDirection;
			m_PreviousCameraMoverPosition = m_CameraMover.position;

			// Before Init, the requested movement is dropped and only the ease and target fields
			// above are changed.
			if( m_IsInitialized )
			{
				if( !m_HasData )
				{
					m_HasData = true;
				}

				m_NextMovementType = type;
				m_MovementDuration = duration;
				SetNextMove( lane, height );
			}
		}

		public void SetAtoBMovement( 
			Vector3 a, 
			Vector3 b, 
			float duration, 
			bool angleTowardsTarget, 
			bool startPositionIsRelative = true,
			Transform toMove = null, 
			Ease easeType = Ease.Linear )
		{
			if( !m_HasData )
			{
				m_HasData = true;
			}

			m_CurrentEaseType = easeType;
			m_TargetToMove = toMove;
			m_AngleTowardsTarget = angleTowardsTarget;
			m_IsIdle = false;

			m_NextMovementType = eMovementType.ChargeMovement;
			m_CurrentMovementType = eMovementType.ChargeMovement;

			// Normal Movement stuff.
			m_MovementStartPosition = a;
			// Z is fixed before the offset is added. RemoveZComponent keeps it at Z_DEPTH.
			m_MovementStartPosition.z = Z_DEPTH;

			if( startPositionIsRelative )
			{
				m_MovementStartPosition += RemoveZComponent( m_CameraMover.position );
			}

			m_TargetPosition = b;
			// b is always relative to the camera mover, while a is relative only when
			// startPositionIsRelative is set.
			m_TargetPosition += RemoveZComponent( m_CameraMover.position );
			m_TargetPosition.z = Z_DEPTH;

			m_CurrentScreenAnchor = Vector3.zero;

			m_MovementDuration = duration;
			m_StartTime = Time.time;
			// When angling, m_XMovementDirection keeps its previous value.
			if( !m_AngleTowardsTarget )
			{
				float xDifference = m_MovementStartPosition.x - m_TargetPosition.x;
				m_XMovementDirection = Mathf.Abs( xDifference ) > X_MOVEMENT_DIRECTION_THRESHOLD ? Mathf.Sign( xDifference ) : 0;
			}

			// Applies the start position straight away instead of waiting for the next physics
			// update.
			Move();
		}

		public float SetToSecondPhase( Action<string> callback )
		{
			return m_AnimationHandler.SetToSecondPhase( callback );
		}

		public void ShowTell( Action callback = null, bool playOverDuration = false, float duration = 1 )
		{
			m_AnimationHandler.PlayTell( callback, playOverDuration, duration );
		}

		public void ResetPlaneToIdle()
		{
			m_AnimationHandler.PlayIdle();
		}

		public void BankPlane( bool bankRight )
		{
			m_AnimationHandler.BankPlane( bankRight );
		}

		public void TransformToRobot( Action<string> callback )
		{
			m_AnimationHandler.TransformToRobot( callback );
		}

		public float TransformToPlane( Action<string> callback )
		{
			return m_AnimationHandler.TransformToPlane( callback );
		}

		/// <summary>
		/// Shifting both ends keeps the interpolation ratio valid after a world shift.
		/// </summary>
		public void OnWorldShift( Vector3 shift )
		{
			m_TargetPosition += shift;
			m_MovementStartPosition += shift;
		}

		public void SeedRandom( Random random )
		{
			m_Random = random.GetRandomInstance( this );
		}

		public int GetSeedOffset()
		{
			return 0;
		}

		public void ResetAnimate()
		{
			m_AnimationHandler.Animate( m_XMovementDirection, m_MovementDuration );
		}

		public void OverrideScreenHeightAvailableRatio( float ratio )
		{
			m_OverrideScreenHeightAvailableRatio = ratio;
			UpdateScreenSize( true );
		}

		public void OverrideBattleFieldTopBuffer( float topBuffer )
		{
			m_OVerrideTopScreenBuffer = topBuffer;
			UpdateScreenSize( true );
		}

		protected void SetNextMove(
			int lane = 0,
			int height = 0 )
		{
			m_CurrentMovementType = m_NextMovementType;

			// Every move starts from wherever the heli currently is.
			m_MovementStartPosition = transform.position;
			m_StartTime = Time.time;

			switch( m_NextMovementType )
			{
				case eMovementType.Idle:
					{
						m_IsIdle = true;
						m_XMovementDirection = 0;
					}
					break;

				case eMovementType.GoToRandomLocation:
					{
						m_IsIdle = false;
						m_CurrentScreenAnchor = PickScreenAnchor();
						// Right-side anchors are pulled inward. For example, 0.66 becomes 0.41.
						if( m_CurrentScreenAnchor.x > 0 )
						{
							m_CurrentScreenAnchor.x -= ROAD_WIDTH_PADDING;
						}

						// The offset is ±1.25 toward the centre. On the left side, the check below
						// reduces 1.25 to 1.0. For example, anchor -1 gives x = 8.75 * -1 + 1.0 =
						// -7.75, and anchor 1 gives 8.75 * 0.75 - 1.25 = 5.3125.
						float xOffset = m_CurrentScreenAnchor.x == 0 ? 0 : m_CurrentScreenAnchor.x > 0 ? -1.25f : 1.25f;
						if( xOffset > ROAD_WIDTH_PADDING )
						{
							xOffset -= ROAD_WIDTH_PADDING;
						}

						SetTargetPosition( xOffset );
					}
					break;

				case eMovementType.GoToLane:
					{
						m_IsIdle = false;
						m_CurrentLane = lane;
						m_CurrentScreenAnchor = HELI_SCREEN_ANCHORS[NUMBER_OF_LANES * height + m_CurrentLane];

						float xOffset = m_CurrentScreenAnchor.x == 0 ? 0 : m_CurrentScreenAnchor.x > 0 ? -1.25f : 1.25f;
						SetTargetPosition( xOffset );
					}
					break;

				case eMovementType.FlyAway:
					{
						m_IsIdle = false;

						// Added to the current anchor, so a repeated FlyAway climbs another 10
						// half-heights.
						m_CurrentScreenAnchor += RUN_AWAY_SCREEN_ANCHOR;
						SetTargetPosition();
					}
					break;

				case eMovementType.Intro:
					{
						// Starts one full screen height above the camera mover, then flies to
						// anchor 10, which is (0, 0).
						Vector3 introPos = m_CameraMover.position + IntroStartPosition;
						introPos.z = Z_DEPTH;
						transform.position = introPos;

						m_MovementStartPosition = introPos;
						m_IsIdle = false;
						m_CurrentScreenAnchor = HELI_SCREEN_ANCHORS[10];

						SetTargetPosition();
					}
					break;

				case eMovementType.NoMove:
					{
						// The target equals the start, so the heli holds position for the duration
						// and then reports done.
						m_TargetPosition = m_MovementStartPosition;
						m_XMovementDirection = 0;
					}
					break;

				case eMovementType.Null:
					m_XMovementDirection = 0;
					break;
			}

			Move();

			// Intro does not drive the banking animation.
			if( m_CurrentMovementType != eMovementType.Intro )
			{
				m_AnimationHandler.Animate( m_XMovementDirection, m_MovementDuration );
			}
		}

		/// <summary>
		/// Target is the camera mover's XY plus (halfWidth * anchor.x + xOffset, centreHeight +
		/// halfHeight * anchor.y). With halfWidth 8.75, anchor (0.33, 1) and xOffset -1.25, x is
		/// 1.6375.
		/// </summary>
		protected void SetTargetPosition( float xOffset = 0 )
		{
			m_TargetPosition = new Vector3(
				m_HalfBattlefieldWidth * m_CurrentScreenAnchor.x + xOffset,
				m_BattleFieldCenterHeight + m_HalfBattleFieldHeight * m_CurrentScreenAnchor.y,
				Z_DEPTH );

			m_TargetPosition += RemoveZComponent( m_CameraMover.position );

			float xDifference = m_TargetPosition.x - m_MovementStartPosition.x;
			// Only displacements beyond 2.25 units set a direction. For example, dx = 2 gives 0
			// and dx = -3 gives -1.
			m_XMovementDirection = Mathf.Abs( xDifference ) > X_MOVEMENT_DIRECTION_THRESHOLD ? Mathf.Sign( xDifference ) : 0;
		}

		private Vector3 PickScreenAnchor()
		{
			// Get a random Screen Anchor then using it to calculate a random horizontal movement
			// Never to the same side for the maximum amount of time.
			m_CurrentLane = (m_CurrentLane + m_Random.Range( 2, NUMBER_OF_LANES - 1 )) % NUMBER_OF_LANES;
			int yOffset = m_Random.Range( 0, NUMBER_OF_HEIGHT_POSITIONS );
			return HELI_SCREEN_ANCHORS[NUMBER_OF_LANES * yOffset + m_CurrentLane];
		}

		private void Move()
		{
			// Do the Actual position update of the Heli.
			m_Ratio = DG.Tweening.Core.Easing.EaseManager.Evaluate(
				m_CurrentEaseType,
				DG.Tweening.Core.Easing.EaseManager.ToEaseFunction( m_CurrentEaseType ),
				Mathf.Clamp( Time.time - m_StartTime, 0, m_MovementDuration ),
				m_MovementDuration,
				0,
				0 );

			if( m_TargetToMove != null )
			{
				m_TargetToMove.position = Vector3.Lerp( m_MovementStartPosition, m_TargetPosition, m_Ratio );

				if( m_AngleTowardsTarget )
				{
					m_TargetToMove.up = -( m_MovementStartPosition - m_TargetPosition ).normalized;
					// Keeps only the Z rotation so the object stays in the XY plane.
					m_TargetToMove.eulerAngles = ( Vector3.forward ) * m_TargetToMove.eulerAngles.z;
				}
			}
			else
			{
				m_Rigidbody.MovePosition( Vector3.Lerp( m_MovementStartPosition, m_TargetPosition, m_Ratio ) );

				if( m_AngleTowardsTarget )
				{
					transform.up = (m_MovementStartPosition - m_TargetPosition).normalized;
					transform.eulerAngles = ( Vector3.forward ) * transform.eulerAngles.z;
				}
			}


			if( OnNextPositionSet != null )
			{
				// Runs one frame later. OnPositionAssigned clears the callback, so several
				// scheduled calls still invoke it once.
				DelayCall.ByOneFrame( OnPositionAssigned );
			}

			if( m_Ratio >= 1 )
			{
				// Clearing m_HasData stops Move and Idle until a new movement is set, so
				// OnMoveDone fires once per move.
				m_HasData = false;
				if( OnMoveDone != null )
				{
					OnMoveDone( m_CurrentMovementType ); // Finalize the movement.
				}
			}
		}

		private void OnPositionAssigned()
		{
			if( OnNextPositionSet != null )
			{
				OnNextPositionSet();
				OnNextPositionSet = null;
			}
		}

		/// <summary>
		/// This function represents the Idle movement state of the Helicopter.
		/// </summary>
		private void Idle()
		{
			// Get how far along the current destination the heli is.
			float deltaTime = Time.time - m_StartTime;
			// Each idle leg lasts 1.2 s. m_MovementDuration is the total idle time left.
			m_Ratio = deltaTime / IDLE_MOVEMENT_DURATION;

			// For example, an idle duration of 2.5 s gives about two legs before OnMoveDone.
			m_MovementDuration -= Time.deltaTime;

			// The Actual Update of the move, for the heli idle.
			m_Rigidbody.MovePosition( Vector3.Lerp( m_MovementStartPosition, m_TargetPosition, EaseInOutCubic( m_Ratio ) ) );

			if( m_Ratio >= 1 )
			{
				++m_IdleWanderCount;
				m_StartTime = Time.time;

				// Instead of doing Randomized Idle Wander, move towards the
				// assigned screen anchors once in awhile to feel more alive and not aimless.
				if( ( m_IdleWanderCount % 2 ) == 0 )
				{
					m_IdleWanderCount = 0;
					m_MovementStartPosition = transform.position;

					float xOffset = m_CurrentScreenAnchor.x == 0 ? 0 : m_CurrentScreenAnchor.x > 0 ? -1.25f : 1.25f;
					m_TargetPosition = new Vector3(
						m_HalfBattlefieldWidth * m_CurrentScreenAnchor.x + xOffset,
						m_BattleFieldCenterHeight + m_HalfBattleFieldHeight * m_CurrentScreenAnchor.y,
						Z_DEPTH );
					m_TargetPosition += RemoveZComponent( m_CameraMover.position );
				}
				else // Idle wander.
				{
					m_MovementStartPosition = transform.position;
					// Each axis gets a value in [-1, 1], scaled by IDLE_MOVEMENT_RADIUS to at most
					// 1.5 units.
					float xDir = m_Random.value * ( m_Random.value > 0.5f ? 1 : -1 );
					float yDir = m_Random.value * ( m_Random.value > 0.5f ? 1 : -1 );
					m_TargetPosition = transform.position + new Vector3( xDir, yDir, 0 ) * IDLE_MOVEMENT_RADIUS;
				}
			}

			if( m_MovementDuration <= 0 )
			{
				m_HasData = false;
				if( OnMoveDone != null )
				{
					OnMoveDone( m_CurrentMovementType );
				}
			}
		}

		/// <summary>
		/// Spin the heli's Rotor.
		/// </summary>
		private void RotateRotor()
		{
			if( m_Rotor != null )
			{
				// 3 revolutions per second is 1080 degrees per second, wrapped to [0, 360).
				m_RotorCurrentRotation.z = ( m_RotorCurrentRotation.z + ( ROTOR_ROTATION_SPEED * 360 ) * Time.deltaTime ) % 360;
				m_Rotor.localEulerAngles = m_RotorCurrentRotation;
			}
		}

		/// <summary>
		/// Update the current and target positions based on the position
		/// change of the Camera Mover.
		/// </summary>
		private void UpdatePositions()
		{
			UpdateScreenSize();

			// Apply Camera Mover's change in position to all the underlying positions
			// so the heli doesn't get affected by it.
			Vector3 deltaPos = m_CameraMover.position - m_PreviousCameraMoverPosition;
			m_TargetPosition += deltaPos;
			m_MovementStartPosition += deltaPos;
			m_Rigidbody.MovePosition( transform.position + deltaPos );
			if( m_TargetToMove != null )
			{
				m_TargetToMove.position += deltaPos;
			}

			m_PreviousCameraMoverPosition = m_CameraMover.position;
		}

		/// <summary>
		/// Update the Screen Size vatiables as both Dynamic Cameraman and
		/// setting overrides affect the available space the helicopter can
		/// operate in.
		/// </summary>
		/// <param name="hasOverride">Whether the update is the result of an override or not.</param>
		private void UpdateScreenSize( bool hasOverride = false )
		{
			bool hasSizeUpdate = hasOverride;
			// Battlefield values are recomputed only when size, camera or override changes.
			if( m_CurrentOrthographicSize != m_Camera.orthographicSize )
			{
				hasSizeUpdate = true;
				m_CurrentOrthographicSize = m_Camera.orthographicSize;
			}

			// A new virtual camera can have a different transposer and ScreenY, so it is looked up
			// again.
			if( m_CurrentVirtualCam == null || m_CurrentVirtualCam != m_CameraController.CurrentVirtualCamera )
			{
				hasSizeUpdate = true;
				m_CurrentVirtualCam = m_CameraController.CurrentVirtualCamera;
				m_Transposer = m_CurrentVirtualCam.GetCinemachineComponent<CinemachineFramingTransposer>();
			}

			if( hasSizeUpdate )
			{
				float cameraHeightOffset = 0;
				if( m_Transposer != null )
				{
					cameraHeightOffset = m_Transposer.m_ScreenY;
					cameraHeightOffset -= 0.5f;
				}

				m_HalfBattlefieldWidth = ROAD_WIDTH / 2;
				m_HalfBattleFieldHeight = m_CurrentOrthographicSize * ScreenHeightAvailableRatio;
				// Example: orthographic size 10, ratio 0.15, ScreenY 0.5 and buffer 0.2 give half
				// height 1.5. The centre is 8.5 + 0 - 20 * 0.2 = 4.5, so the band spans y 3 to 6
				// above the camera mover.
				m_BattleFieldCenterHeight = ( m_CurrentOrthographicSize - m_HalfBattleFieldHeight ) + ( cameraHeightOffset * m_CurrentOrthographicSize * 2 );
				m_BattleFieldCenterHeight -= ( m_CurrentOrthographicSize * 2 ) * TopScreenBuffer;
			}
		}

		/// <summary>
		/// Interpolate between start and end position using in and out easing.
		/// </summary>
		/// <param name="ratio">The Ratio.</param>
		/// <returns></returns>
		private float EaseInOutCubic( float ratio )
		{
			if( ratio < 0.5f )
				return 4 * ratio * ratio * ratio;

			// Example: 0.25 maps to 0.0625 and 0.75 maps to 0.9375.
			float f = 2 * ratio - 2;
			return 0.5f * f * f * f + 1;
		}

		/// <summary>
		/// Set the Z component of vector to zero.
		/// </summary>
		/// <param name="vector">vector.</param>
		/// <returns></returns>
		private Vector3 RemoveZComponent( Vector3 vector )
		{
			return Vector3.right * vector.x + Vector3.up * vector.y;
		}

		public enum eMovementType
		{
			Null = 0,
			Idle = 1,
			GoToRandomLocation = 2,
			GoToLane = 3,
			FlyAway = 4,
			Intro = 5,
			NoMove = 6,
			ChargeMovement = 7
		}
	}
}
