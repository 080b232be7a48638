using TelraTia.BBDrift.Configs;

namespace TelraTia.BBDrift
{
	/// <summary>
	/// 2XX Mission
	/// </summary>
	public class MissionDoubleDouble : BaseAdMission
	{
		/// <summary>
		/// This is the minimum number of loops without ads before the mission can be offered.
		/// </summary>
		private const int LOOP_WITHOUT_REWARDED_AD_TO_ENABLE_MISSION = 5;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="configData">Data from Json</param>
		/// <param name="currentIndex">Is it the initial mission or assigned later</param>
		/// <param name="currentTier">Tier</param> 
		/// <param name="bossIndex">Boss index</param>
		public MissionDoubleDouble(MissionData configData, int currentIndex, int currentTier, int bossIndex) : base(configData, currentIndex, currentTier, bossIndex) {}

        #region Inherited

		/// <summary>
		/// !(x &lt; 5) means x &gt;= 5. For example, 4 loops since ads excludes the mission and 5
		/// includes it.
		/// </summary>
		public override bool IsIncludedInMissionSelection => base.IsIncludedInMissionSelection && !(Singleton<GameStatistics>.Instance.LoopsSinceAds < LOOP_WITHOUT_REWARDED_AD_TO_ENABLE_MISSION);

		#endregion
	}
}
