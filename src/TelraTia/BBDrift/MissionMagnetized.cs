/*
 * A boost mission that enters selection only after the magnet pickup has been unlocked.
 */
namespace TelraTia.BBDrift {

	public class MissionMagnetized : BoostMissionBase {
		public MissionMagnetized(MissionData configData, int currentIndex, int currentTier, int bossIndex) : base(configData, currentIndex, currentTier, bossIndex) { }

		protected override CarUtilities.ePickup RequiredUnlockedBoost {
			get {
				return CarUtilities.ePickup.MAGNET_PICKUP;
			}
		}
	}
}
