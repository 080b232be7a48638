/*
 * A mission that joins selection only when the base rule allows it and the pickup named by
 * RequiredUnlockedBoost is unlocked in BoostDataManager.
 */
using TelraTia.BBDrift.Configs;

namespace TelraTia.BBDrift {
	public class BoostMissionBase : BaseMission {

		/// <summary>
		/// Subclasses override this with a fixed pickup.
		/// </summary>
		protected virtual CarUtilities.ePickup RequiredUnlockedBoost { get; }

		public BoostMissionBase(MissionData configData, int currentIndex, int currentTier, int bossIndex) : base(configData, currentIndex, currentTier, bossIndex) { }

		public override bool IsIncludedInMissionSelection {
			get {
				return base.IsIncludedInMissionSelection && BoostDataManager.Instance.IsPickupUnlocked(RequiredUnlockedBoost);
			}
		}
	}
}
