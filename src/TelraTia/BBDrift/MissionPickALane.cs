/*
 * Runs a mission that asks the player to spend time in one randomly chosen road lane, and persists
 * that lane under the mission key. LoadProgress restores or picks the lane. ShouldHandleEvent
 * turns the lane-time dictionary posted by the lane tracker into a whole-second progress value.
 * Completed clears the lane so that a new one is picked later.
 */
using System;
using System.Collections.Generic;
using TelraTia.BBDrift.GameScene;

using UnityEngine;

namespace TelraTia.BBDrift
{
	/// <summary>
	/// Pick A Lane Mission
	/// </summary>
	public class MissionPickALane : BaseMission
	{
		/// <summary>
		/// The lane tracker posts its Dictionary&lt;eLane, float&gt; of seconds under this event
		/// key.
		/// </summary>
		public const string CURRENT_TIME_SPENT_IN_LANES_KEY = "CURRENT_TIME_SPENT_IN_LANES_KEY";
		
		public enum eLane
		{
			LEFT = 0,
			MIDDLE = 1,
			RIGHT = 2,
			SIDEWALK_LEFT = 3,
			SIDEWALK_RIGHT = 4
		}
		/// <summary>
		/// Formatted with ConfigData.Key; for example, key M1 gives M1_CurrentLane.
		/// </summary>
		private const string CURRENT_LANE_SAVE_KEY = "{0}_CurrentLane";

		// Store the key that indicates which lane needs to be progressed
		private eLane? m_CurrentLane;

		/// <summary>
		/// Only these three lanes can be chosen, so a sidewalk is never the target.
		/// </summary>
		private readonly Dictionary<eLane, string> LaneStrings = new Dictionary<eLane, string>
		{
			{ eLane.LEFT, "MISSION_FILLERWORD_11" },
			{ eLane.MIDDLE, "MISSION_FILLERWORD_13" },
			{ eLane.RIGHT, "MISSION_FILLERWORD_12" }
		};

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="configData">Data from Json</param>
		/// <param name="currentIndex">Is it the initial mission or assigned later</param>
		/// <param name="currentTier">Tier</param> 
		/// <param name="bossIndex">Boss index</param>
		public MissionPickALane(MissionData configData, int currentIndex, int currentTier, int bossIndex) : base(configData, currentIndex, currentTier, bossIndex) { }


		public override string Description => string.Format(LocalizationManager.Instance.GetLocalizedString(
								ConfigData.DescriptionFormat),
								this.NumericalObjectives, 
								LocalizationManager.Instance.GetLocalizedString(LaneStrings[m_CurrentLane.Value]));

		public override void SaveProgress()
		{
			base.SaveProgress();

			if (m_CurrentLane.HasValue)
			{
				SaveManager.Instance.Save(String.Format(CURRENT_LANE_SAVE_KEY, ConfigData.Key), m_CurrentLane.Value.ToString());
			}
            else
            {
				SaveManager.Instance.Save(String.Format(CURRENT_LANE_SAVE_KEY, ConfigData.Key), null);
            }
		}

		public override void LoadProgress()
		{
			base.LoadProgress();

			string savedValue = SaveManager.Instance.Load(String.Format(CURRENT_LANE_SAVE_KEY, ConfigData.Key), null);
            if (string.IsNullOrEmpty(savedValue))
            {
				// Choose random lane
				var lanes = new List<eLane>(this.LaneStrings.Keys);
				// Picks from the LaneStrings keys, then saves right away so later loads keep the
				// same lane.
				m_CurrentLane = lanes[SingletonComponent<MissionDataManager>.Instance.MyRandom.Range(0, lanes.Count)];
				SaveProgress();
			}
            else
            {
				// Convert to eLane
				m_CurrentLane = (eLane)Enum.Parse(typeof(eLane), savedValue);
			}
		}

		public override void Completed()
		{
			base.Completed();

			// With no lane set, SaveProgress writes null, and LoadProgress picks a new lane
			// whenever the saved value is empty.
			m_CurrentLane = null;
		}

		public override bool ShouldHandleEvent(MissionEvent missionEvent)
		{
			if(base.ShouldHandleEvent(missionEvent) && missionEvent.Values.ContainsKey(CURRENT_TIME_SPENT_IN_LANES_KEY))
            {
				// Seconds are truncated to whole numbers; for example, 7.9 s in the target lane
				// reports 7.
				int progressedValue = (int)((Dictionary<eLane, float>)missionEvent.Values[CURRENT_TIME_SPENT_IN_LANES_KEY])[m_CurrentLane.Value];

				missionEvent.Values.Add("NEW_VALUE_KEY", progressedValue);

				return true;
			}

			return false;
		}
	}
}
