/*
 * A boost mission available for selection only when the laser pickup is unlocked.
 */
namespace TelraTia.BBDrift {
	public class MissionLaserPickup : BoostMissionBase {
		public MissionLaserPickup(MissionData configData, int currentIndex, int currentTier, int bossIndex) : base(configData, currentIndex, currentTier, bossIndex) { }

		protected override CarUtilities.ePickup RequiredUnlockedBoost {
			get {
				return CarUtilities.ePickup.LASER_PICKUP;
			}
		}
	}
}
