/*
 * A boost mission that is selectable only once the tri-shot pickup has been unlocked.
 */
namespace TelraTia.BBDrift {
	public class Mission3For1 : BoostMissionBase {
		public Mission3For1(MissionData configData, int currentIndex, int currentTier, int bossIndex) : base(configData, currentIndex, currentTier, bossIndex) { }

		protected override CarUtilities.ePickup RequiredUnlockedBoost {
			get {
				return CarUtilities.ePickup.TRI_SHOT_PICKUP;
			}
		}
	}
}
