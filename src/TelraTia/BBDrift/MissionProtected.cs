/*
 * A boost mission offered only once the shield pickup is unlocked for the player.
 */
namespace TelraTia.BBDrift {
	public class MissionProtected : BoostMissionBase {
		public MissionProtected(MissionData configData, int currentIndex, int currentTier, int bossIndex) : base(configData, currentIndex, currentTier, bossIndex) { }

		protected override CarUtilities.ePickup RequiredUnlockedBoost {
			get {
				return CarUtilities.ePickup.SHIELD_PICKUP;
			}
		}
	}
}
