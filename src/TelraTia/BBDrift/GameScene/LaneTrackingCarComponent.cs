/*
 * Measures how long the car spends in each lane from its x position, reports those totals to
 * missions on a repeating timer, and drops a sidewalk dislodger object when the car stays on a
 * sidewalk too long. An outside caller drives FixedUpdateTimeInLane to add time. Update only ticks
 * the refresh timer, whose completion sends the lane dictionary and restarts the timer. Start must
 * run first, because it sets up the controller, the camera and the dislodge threshold.
 */
using System.Collections.Generic;
using TelraTia.BBDrift.GameModes;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameEvents;

using UnityEngine;
using System;
using TelraTia.BBDrift.Configs;

namespace TelraTia.BBDrift.GameScene
{
	public class LaneTrackingCarComponent : MonoBehaviour
	{
		/// <summary>
		/// Lane bands mirror around x = 0: |x| &gt;= 6.5 is a sidewalk, 3.75 &lt;= |x| &lt; 6.5 is
		/// an outer lane and |x| &lt;= 1.21 is the middle lane. Positions between these bands count
		/// toward no lane.
		/// </summary>
		private const float SIDEWALK_X_POSITION_ABSOLUTE = 6.5f;
		private const float LAST_LANE_X_POSITION_ABSOLUTE = 3.75f;
		private const float MIDDLE_LANE_X_POSITION_ABSOLUTE = 1.21f;

		[SerializeField]
		protected string m_SidewalkDislodgerPath;

		/// <summary>
		/// Holds accumulated seconds per lane. The road lanes only grow. Both sidewalk entries are
		/// zeroed whenever a call finds the car off a sidewalk or tracking off, so they hold the
		/// length of the current stay.
		/// </summary>
		Dictionary<MissionPickALane.eLane, float> m_TimeSpentInEachLane = new Dictionary<MissionPickALane.eLane, float>
		{
			{MissionPickALane.eLane.LEFT, 0 },
			{MissionPickALane.eLane.MIDDLE, 0 },
			{MissionPickALane.eLane.RIGHT, 0 },
			{MissionPickALane.eLane.SIDEWALK_LEFT, 0 },
			{MissionPickALane.eLane.SIDEWALK_RIGHT, 0 }
		};

		BBDriftTimer m_RefreshTimer = new BBDriftTimer(1f, true);

		float xPosition;

		Camera m_MainCamera;

		/// <summary>
		/// This is a fallback; Start replaces it with the configured value.
		/// </summary>
		private float m_SidewalkStayDurationBeforeDislodge = 10f;

        #region Monobehaviour

		private void Start()
        {
			// The handler restarts the timer itself, so reports keep repeating.
			m_RefreshTimer.m_OnDone = UpdateMissionProgression;
			m_RefreshTimer.Start();

            m_MainCamera = CameraManager.Instance.MainCamera;

            m_SidewalkStayDurationBeforeDislodge = Singleton<ConfigLoader>.Instance.GameModeConfig.ActiveConfig.GameModeConfig.SidewalkStayDurationBeforeDislodge;

			m_GameModeController = InGameServiceLocator.Instance.GetService<GameModeController>();
			m_GameModeController.SegmentSpawned += OnSegmentSpawned;
		}

        private void Update()
        {
			m_RefreshTimer.Update();
		}
        private void OnDestroy()
        {
            if (m_GameModeController != null)
            {
				m_GameModeController.SegmentSpawned -= OnSegmentSpawned;
			}
		}

		#endregion

		/// <summary>
		/// Used by the Physics controller to reset the tracking properly
		/// </summary>
		public void FixedUpdateTimeInLane()
        {
			// Example: x = -5 is past -3.75 but not past -6.5, so LEFT gains the frame time, while
			// x = 2 lies between 1.21 and 3.75 and adds to no lane. On each side the sidewalk test
			// must come before the outer-lane test it overlaps.
			xPosition = transform.position.x;

			m_IsOnSidewalk = false;

            if (xPosition <= -SIDEWALK_X_POSITION_ABSOLUTE)
            {
				m_IsOnSidewalk = true;
				m_TimeSpentInEachLane[MissionPickALane.eLane.SIDEWALK_LEFT] += Time.deltaTime;
            }
            else if (xPosition <= -LAST_LANE_X_POSITION_ABSOLUTE)
            {
				m_TimeSpentInEachLane[MissionPickALane.eLane.LEFT] += Time.deltaTime;
			}
            else if (xPosition >= -MIDDLE_LANE_X_POSITION_ABSOLUTE && xPosition <= MIDDLE_LANE_X_POSITION_ABSOLUTE)
            {
				m_TimeSpentInEachLane[MissionPickALane.eLane.MIDDLE] += Time.deltaTime;
            }
			else if (xPosition >= SIDEWALK_X_POSITION_ABSOLUTE)
			{
				m_IsOnSidewalk = true;
				m_TimeSpentInEachLane[MissionPickALane.eLane.SIDEWALK_RIGHT] += Time.deltaTime;
			}
            else if (xPosition >= LAST_LANE_X_POSITION_ABSOLUTE)
            {
				m_TimeSpentInEachLane[MissionPickALane.eLane.RIGHT] += Time.deltaTime;
			}

            // Any call off a sidewalk, or outside a tracked segment, zeroes both sidewalk
            // counters, so a dislodge needs one unbroken stay.
            if (m_IsOnSidewalk && m_IsTrackingSidewalks)
            {
				CheckSidewalkStay(); 
            }
            else
            {
				ResetSidewalkStay();
            }
        }

		/// <summary>
		/// Update Mission progression
		/// </summary>
		private void UpdateMissionProgression()
        {
			// The live dictionary is sent, not a copy, so later calls keep changing the same
			// object that handlers received.
			Dictionary<string, object> eventValues = new Dictionary<string, object>();
			eventValues.Add("MISSION_KEY", "MissionPickALane");
			eventValues.Add(MissionPickALane.CURRENT_TIME_SPENT_IN_LANES_KEY, m_TimeSpentInEachLane);

			GameEventDispatcher.DispatchEvent(new MissionEvent(eventValues));

			m_RefreshTimer.Start();
		}

		/// <summary>
		/// Reset sidewalk stay
		/// </summary>
		private void ResetSidewalkStay()
        {
			m_TimeSpentInEachLane[MissionPickALane.eLane.SIDEWALK_LEFT] = 0f;
			m_TimeSpentInEachLane[MissionPickALane.eLane.SIDEWALK_RIGHT] = 0f;
		}

		/// <summary>
		/// Check sidewalk stay
		/// </summary>
		private void CheckSidewalkStay()
        {
            // Left is checked first, so if both counters have reached the threshold only the left
            // side fires.
            if (m_TimeSpentInEachLane[MissionPickALane.eLane.SIDEWALK_LEFT] >= m_SidewalkStayDurationBeforeDislodge)
            {
                FireSidewalkDrone(false);
            }
            else if (m_TimeSpentInEachLane[MissionPickALane.eLane.SIDEWALK_RIGHT] >= m_SidewalkStayDurationBeforeDislodge)
            {
                FireSidewalkDrone(true);
            }
        }

		/// <summary>
		/// Fire sidewalk
		/// </summary>
		private void FireSidewalkDrone(bool isRight)
        {
			InGameServiceLocator serviceLocator = InGameServiceLocator.Instance;
			RoadObjectPool roadObjectPool = serviceLocator.GetService<RoadObjectPool>();

			// The counters are zeroed before spawning, so the next dislodge needs another full
			// stay.
			ResetSidewalkStay();

			// The following is just a simple way of allowing a GameObject drone prefab to work
			GameEntity tiltObstructionInstance = roadObjectPool.GetEntity(m_SidewalkDislodgerPath);
			// On first use of this path, a one-entity pool is built from the loaded asset, which
			// may be either a GameObject or a GameEntity.
			if (tiltObstructionInstance == null)
			{
				UnityEngine.Object assetPrefab = SingletonComponent<LoadingManager>.Instance.GetAsset(m_SidewalkDislodgerPath);

				GameObject assetGameObject = assetPrefab as GameObject;
				if (assetGameObject == null && assetPrefab is GameEntity)
				{
					assetGameObject = (assetPrefab as GameEntity).gameObject;
				}

				roadObjectPool.CreateEntityPool(m_SidewalkDislodgerPath, assetGameObject, 1);
				tiltObstructionInstance = roadObjectPool.GetEntity(m_SidewalkDislodgerPath);
			}

			tiltObstructionInstance.transform.parent = m_GameModeController.transform;

			// Camera y plus the orthographic half-height gives the top edge of the view, so the
			// object appears at the top above the occupied sidewalk, at x = ±6.5 and z = -9.
			float yPos = m_MainCamera.transform.position.y + m_MainCamera.orthographicSize;

			tiltObstructionInstance.transform.position = new Vector3(SIDEWALK_X_POSITION_ABSOLUTE * (isRight ? 1 : -1), yPos, -9f);
			tiltObstructionInstance.Initialize(null, null);
		}

        #region HelperMethods

		#region Segment spawning
		private GameModeController m_GameModeController;

		private bool m_IsTrackingSidewalks;
		private bool m_IsOnSidewalk;

		private void OnSegmentSpawned(int segmentUnitLength, Segment segment, GameObject createdSegment)
		{
			// Each spawned segment overwrites this flag, so tracking follows the latest segment
			// only.
			m_IsTrackingSidewalks = segment.m_Biome == eBiomeId.CITY && segment.m_Type == (string)eGameModeStateId.DODGING_STATE;
		}
		#endregion

		#endregion
	}
}
