using System.Collections.Generic;
using TelraTia.JsonUtilities;
using UnityEngine.SceneManagement;

namespace TelraTia.BBDrift.PlayerInsights
{
    /// <summary>
    /// The player's behaviour profile, kept in the save: whether they watch or skip the ads they are offered, what they
    /// spent, how often they were defeated and given a backup. Upsell moments offer the starter pack to a player who
    /// never paid.
    /// </summary>
    public class PlayerProfile : Singleton<PlayerProfile>
    {
        private const string PROFILE_SAVE_KEY = "PLAYER_PROFILE";
        private const string GO_TO_STARTER_PACK_UPSELL_POPUP_ACTION = "GO_TO_STARTER_PACK_UPSELL_POPUP";
        private const string IS_UPSELL_MOMENT_PARAM = "IS_UPSELL_MOMENT";

        /// <summary>
        /// A player's profile data.
        /// </summary>
        public class Profile
        {
            public int AdsPrompted;
            public int AdsWatched;
            public int PlayerDefeatCount { get; set; }
            public int CallForBackUpGiven { get; set; }
            public float NetSpending { get; set; }

            /// <summary>
            /// A watcher watched at least half of the ads offered to them, a skipper fewer; NONE before any offer.
            /// </summary>
            public eAdWatchStatus AdWatchStatus
            {
                get
                {
                    if (AdsPrompted == 0)
                    {
                        return eAdWatchStatus.NONE;
                    }

                    return AdsWatched * 2 >= AdsPrompted ? eAdWatchStatus.WATCHER : eAdWatchStatus.SKIPPER;
                }
            }

            public void OnAdPrompted(string location)
            {
                AdsPrompted++;
            }

            public void OnAdWatched()
            {
                AdsWatched++;
            }
        }

        public Profile CurrentPlayerProfile { get; private set; }

        /// <summary>
        /// At an upsell moment, a player who never paid and has not bought the starter pack is offered it.
        /// </summary>
        public void TriggerUpsellMoment(eUpsellMoment moment)
        {
            if (moment == eUpsellMoment.NONE || CurrentPlayerProfile.NetSpending > 0 || Singleton<UpsellController>.Instance.HasPurchasedStarterPack)
            {
                return;
            }

            Dictionary<string, object> parameters = new Dictionary<string, object>();
            parameters.Add(IS_UPSELL_MOMENT_PARAM, moment);

            Singleton<UserPropertyTracking>.Instance.UpsellSeen();
            FlowManager.Instance.TriggerAction(GO_TO_STARTER_PACK_UPSELL_POPUP_ACTION, parameters, null, LoadSceneMode.Additive);
        }

        public void SaveProfile()
        {
            SaveManager.Instance.Save(PROFILE_SAVE_KEY, Newtonsoft.Json.JsonConvert.SerializeObject(CurrentPlayerProfile));
        }

        protected override void Initialize()
        {
            base.Initialize();

            string savedProfile = SaveManager.Instance.Load(PROFILE_SAVE_KEY, string.Empty);
            CurrentPlayerProfile = string.IsNullOrEmpty(savedProfile) ? new Profile() : JsonConvert.Deserialize<Profile>(savedProfile);
        }
    }
}
