namespace TelraTia.BBDrift
{
	/// <summary>
	/// Movie Buff Mission
	/// </summary>
	public class MissionMovieBuff : BaseAdMission
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="configData">Data from Json</param>
		/// <param name="currentIndex">Is it the initial mission or assigned later</param>
		/// <param name="currentTier">Tier</param> 
		/// <param name="bossIndex">Boss index</param>
		public MissionMovieBuff(MissionData configData, int currentIndex, int currentTier, int bossIndex) : base(configData, currentIndex, currentTier, bossIndex) { }
	
		/// <summary>
		/// The base check is skipped, so any event whose MISSION_KEY is the string "WatchedAdEvent"
		/// counts. A non-string value throws on the cast.
		/// </summary>
		public override bool ShouldHandleEvent(MissionEvent missionEvent)
		{
			return missionEvent.Values.ContainsKey("MISSION_KEY") && (string)missionEvent.Values["MISSION_KEY"] == "WatchedAdEvent";
		}
	}
}
