using System.Collections.Generic;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.WorldWideEvents;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TelraTia.BBDrift.Crate
{
    /// <summary>
    /// The crate screen of the flow's FREE_CRATE: it opens the crates of its parameters (RewardInfo, CrateVisual,
    /// CrateTier, IS_EVENT_REWARD) one after the other through its <see cref="CrateRewardContext"/>, gives each
    /// reward to the player as its sequence completes, then goes to the events screen (event crates), the boss
    /// leaderboard (a boss's crate) or, with no crate, the character select.
    /// </summary>
    public class CrateRewardView : View
    {
        private const string REWARD_INFO_KEY = "RewardInfo";
        private const string CRATE_VISUAL_KEY = "CrateVisual";
        private const string CRATE_TIER_KEY = "CrateTier";
        private const string FROM_KEY = "FROM";
        private const string REWARD_LOCATION = "Crate";

        #region Inspector
        [SerializeField] private CrateRewardContext m_CrateRewardContext = null;
        #endregion

        #region Private Vars
        private List<CrateConfig.sRewardInfo> m_Rewards = new List<CrateConfig.sRewardInfo>();
        private List<CrateConfig.VisualType> m_Visuals = new List<CrateConfig.VisualType>();
        private List<int> m_Tiers = new List<int>();
        private bool m_IsEventReward;
        private int m_CrateIndex;
        #endregion

        #region View Methods
        public override void OnViewLoaded(Dictionary<string, object> parameters)
        {
            base.OnViewLoaded(parameters);

            if (parameters != null)
            {
                m_Rewards = GetParameter(parameters, REWARD_INFO_KEY, m_Rewards);
                m_Visuals = GetParameter(parameters, CRATE_VISUAL_KEY, m_Visuals);
                m_Tiers = GetParameter(parameters, CRATE_TIER_KEY, m_Tiers);
                m_IsEventReward = GetParameter(parameters, FlowManagerUtility.IS_EVENT_REWARD, false);
            }

            m_CrateRewardContext.SequenceComplete = OnSequenceComplete;

            if (m_Rewards.Count == 0)
            {
                Leave();
                return;
            }

            // The counters start from the funds without the run's bonus, which the crates show again.
            CrateConfig.sRewardInfo initialValues = new CrateConfig.sRewardInfo();
            initialValues.HardCurrency = PlayerFunds.GetAmount<HardCurrency>();
            initialValues.SoftCurrency = PlayerFunds.GetAmount<SoftCurrency>();
            initialValues.Fuel = PlayerFunds.GetAmount<Fuel>();
            foreach (CrateConfig.sRewardInfo reward in m_Rewards)
            {
                initialValues.HardCurrency -= reward.HardCurrencyBonus;
                initialValues.SoftCurrency -= reward.SoftCurrencyBonus;
            }

            m_CrateRewardContext.SetInitialValues(initialValues);
            StartCrate();
        }
        #endregion

        #region Private Methods
        private static T GetParameter<T>(Dictionary<string, object> parameters, string key, T defaultValue)
        {
            object value;
            return parameters.TryGetValue(key, out value) ? (T)value : defaultValue;
        }

        private void StartCrate()
        {
            CrateConfig.VisualType visual = m_CrateIndex < m_Visuals.Count ? m_Visuals[m_CrateIndex] : CrateConfig.VisualType.NORMAL;
            int tier = m_CrateIndex < m_Tiers.Count ? m_Tiers[m_CrateIndex] : 0;

            m_CrateRewardContext.StartRewardSequence(m_Rewards[m_CrateIndex], visual, tier);
        }

        /// <summary>
        /// Gives the opened crate's reward (its currencies and its boost upgrade; the run's bonus is already in the
        /// wallet), then opens the next crate or leaves.
        /// </summary>
        private void OnSequenceComplete(CrateConfig.sRewardInfo reward, CrateConfig.VisualType visual)
        {
            PlayerFunds.GiveCurrency<HardCurrency>(REWARD_LOCATION, reward.HardCurrency);
            PlayerFunds.GiveCurrency<SoftCurrency>(REWARD_LOCATION, reward.SoftCurrency);
            PlayerFunds.GiveCurrency<Fuel>(REWARD_LOCATION, reward.Fuel);

            if (reward.Pickup != CarUtilities.ePickup.NONE)
            {
                BoostDataManager.Instance.UpgradePickup(reward.Pickup, false);
            }

            // The next crate starts once this one's sequence has wrapped up.
            m_CrateIndex++;
            if (m_CrateIndex < m_Rewards.Count)
            {
                DelayCall.ByOneFrame(StartCrate);
            }
            else
            {
                Leave();
            }
        }

        private void Leave()
        {
            if (m_IsEventReward)
            {
                EventManager.Instance.OnCratesAwarded();
                FlowManager.Instance.TriggerAction(FlowManagerUtility.GO_TO_EVENTS_VIEW, new Dictionary<string, object> { { FROM_KEY, Key } }, null, LoadSceneMode.Additive);
            }
            else if (m_Rewards.Count > 0)
            {
                FlowManager.Instance.TriggerAction(FlowManagerUtility.GO_TO_BOSS_LEADERBOARD, null, null, LoadSceneMode.Additive);
            }
            else
            {
                FlowManagerUtility.ReturnToCharacterSelect();
            }
        }
        #endregion
    }
}
