/*
 * A mission offered in selection only when the client's country code differs from a fixed code,
 * ads can be shown, and the player's ad-watch status is SKIPPER.
 */
namespace TelraTia.BBDrift {
	public class BaseAdMission : BaseMission {

		public BaseAdMission(MissionData configData, int currentIndex, int currentTier, int bossIndex) : base(configData, currentIndex, currentTier, bossIndex) { }

		public override bool IsIncludedInMissionSelection {
			get {
				// All three checks must pass, and they run in order, so a match on the country
				// code skips the ad queries.
				return DataServerClient.Instance.ClientCountryCode.CompareTo("XX") != 0 &&
					AdvertisementUtilities.CanShowAds() == true &&
					TelraTia.BBDrift.PlayerInsights.PlayerProfile.Instance.CurrentPlayerProfile.AdWatchStatus == TelraTia.BBDrift.PlayerInsights.eAdWatchStatus.SKIPPER;
			}
		}

	}
}
