/*
 * A boost mission offered in selection only after the damage pickup has been unlocked.
 */
namespace TelraTia.BBDrift {

	public class MissionBlasterAmp : BoostMissionBase {
		public MissionBlasterAmp(MissionData configData, int currentIndex, int currentTier, int bossIndex) : base(configData, currentIndex, currentTier, bossIndex) { }

		protected override CarUtilities.ePickup RequiredUnlockedBoost {
			get {
				return CarUtilities.ePickup.DAMAGE_PICKUP;
			}
		}
	}
}
