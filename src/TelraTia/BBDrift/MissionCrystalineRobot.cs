using TelraTia.BBDrift.GameScene;

namespace TelraTia.BBDrift
{
	/// <summary>
	/// Crystalline Robot mission
	/// </summary>
	public class MissionCrystalineRobot : BaseMission
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="configData">Data from Json</param>
		/// <param name="currentIndex">Is it the initial mission or assigned later</param>
		/// <param name="currentTier">Tier</param> 
		/// <param name="bossIndex">Boss index</param>
		public MissionCrystalineRobot(MissionData configData, int currentIndex, int currentTier, int bossIndex) : base(configData, currentIndex, currentTier, bossIndex) { }

		/// <summary>
		/// The PLAYER_STATE value must be a boxed eCarStates. Any other type throws on the unboxing
		/// cast, and the key check only guards a missing key.
		/// </summary>
		public override bool ShouldHandleEvent(MissionEvent missionEvent)
		{
            return base.ShouldHandleEvent(missionEvent) &&
				missionEvent.Values.ContainsKey("PLAYER_STATE") &&
				((CarContext.eCarStates)missionEvent.Values["PLAYER_STATE"]) == CarContext.eCarStates.ROBOT_RUN;
		}
	}
}
