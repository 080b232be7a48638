namespace TelraTia.BBDrift
{
	/// <summary>
	/// Upgrade Blaster Missions.
	/// </summary>
	public class MissionUpgradeBlaster : BaseMission
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="configData">Data from Json</param>
		/// <param name="currentIndex">Is it the initial mission or assigned later</param>
		/// <param name="currentTier">Tier</param> 
		/// <param name="bossIndex">Boss index</param>
		public MissionUpgradeBlaster(MissionData configData, int currentIndex, int currentTier, int bossIndex) : base(configData, currentIndex, currentTier, bossIndex) { }

		/// <summary>
		/// The format receives the BUMBLEBEE name as {0} and the blaster stat title as {1}.
		/// NumericalObjectives is not passed.
		/// </summary>
		public override string Description => string.Format(
			LocalizationManager.Instance.GetLocalizedString(ConfigData.DescriptionFormat),
			LocalizationManager.Instance.GetLocalizedString(LocalizationUtilities.CAR_TYPE_TOSTRING[CarUtilities.eCars.BUMBLEBEE]),
			LocalizationManager.Instance.GetLocalizedString("TITLE_STAT_BLASTER"));
	}
}
