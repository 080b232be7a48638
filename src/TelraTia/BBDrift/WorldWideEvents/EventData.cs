/*
 * Plain data record for one parsed event definition. Its reward tiers are value-type structs, so a
 * tier copied out of Tiers can be changed without altering the stored array.
 */
namespace TelraTia.BBDrift.WorldWideEvents
{
	public class EventData
	{
		public struct TierInfo
		{
			public string CrateName;
			public int ScoreRequirement;
			public int SoftCurrencyReward;
			public int HardCurrencyReward;
			public int FuelReward;
			public CarUtilities.ePickup PickupUpgrade;
		}

		public int DataID;
		public TierInfo[] Tiers;
		public string EventName;
		public string EventDescription1;
		public string EventDescription2;
		public string RequirementDescription;
		public string IconBackground;
		public string IconForeground;
		public EventManager.eEventType EventType;

		public string[] EventTargets;
	}
}
