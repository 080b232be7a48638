/*
 * Serializable record of one mission's settings as read from configuration: identity, text keys,
 * objectives, icon layers, and reward and cooldown flags.
 */
using System;

namespace TelraTia.BBDrift
{
	/// <summary>
	/// MissionData
	/// </summary>
	[Serializable]
	public class MissionData
	{
		public string Key;

		public string Type;

		public string RewardGroup;

		public string Title;

		public string[] ObjectIDs;

		public string DescriptionFormat;

		public string FillerKey;

		public bool UpSellMission;

		public int[] NumericalObjectives;

		public string[] IconLayerSprites;

		public bool HasNoCooldownAfterCompletion;
	}
}
