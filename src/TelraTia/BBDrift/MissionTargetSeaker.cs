/*
 * A boost mission that is selectable only after the homing pickup has been unlocked.
 */
namespace TelraTia.BBDrift {
	public class MissionTargetSeaker : BoostMissionBase {
		public MissionTargetSeaker(MissionData configData, int currentIndex, int currentTier, int bossIndex) : base(configData, currentIndex, currentTier, bossIndex) { }

		protected override CarUtilities.ePickup RequiredUnlockedBoost {
			get {
				return CarUtilities.ePickup.HOMING_PICKUP;
			}
		}
	}
}
