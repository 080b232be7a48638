using System.Collections.Generic;
using TelraTia.BBDrift.Character;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Currencies;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TelraTia.BBDrift
{
    /// <summary>
    /// The character-select screen, home of the menus. Play spends a run's fuel and goes to the game scene; short of
    /// fuel, it opens the out-of-fuel popup instead. Its parts start with it: the player's character card once loaded,
    /// the onboarding's steps once open (with the persistent nav bar), and the stat display's waiting unlock when the
    /// screen gets the focus back.
    /// </summary>
    public class CharacterSelectView : View
    {
        private const string RUN_FUEL_LOCATION = "Run";

        [SerializeField]
        private StatDisplay m_StatDisplay;

        [SerializeField]
        private CharacterUI m_CharacterUI;

        [SerializeField]
        private CharacterSelectFTUXHandler m_FTUXHandler;

        /// <summary>
        /// Set while a rewarded ad of a popup is under way: a failed ad is then told to the player.
        /// </summary>
        public static bool ShouldShowErrorOnAdFail { get; set; }

        /// <summary>
        /// Shows the selected character's card.
        /// </summary>
        public override void OnViewLoaded(Dictionary<string, object> parameters)
        {
            base.OnViewLoaded(parameters);
            m_CharacterUI.LoadPlayerData();
        }

        /// <summary>
        /// Starts the onboarding's step for this screen, over the persistent nav bar.
        /// </summary>
        protected override void OnViewOpened()
        {
            base.OnViewOpened();
            m_FTUXHandler.Init(SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI, m_StatDisplay);
        }

        /// <summary>
        /// Plays the unlock that waited for the screen (a character bought in the store).
        /// </summary>
        protected override void OnFocusGain()
        {
            base.OnFocusGain();
            m_StatDisplay.ViewFocusGained();
        }

        public void OnPlayButtonClicked()
        {
            int cost = FuelDataManager.Instance.FuelConfig.ActiveConfig.CostPerRun;

            if (PlayerFunds.GetAmount<Fuel>() >= cost)
            {
                PlayerFunds.SpendCurrency<Fuel>(RUN_FUEL_LOCATION, cost);
                FlowManager.Instance.TriggerAction(FlowManagerUtility.GAME_SCENE_FLOW_KEY, null, null, LoadSceneMode.Additive);
            }
            else
            {
                FlowManager.Instance.TriggerAction(FlowManagerUtility.GO_TO_OUT_OF_FUEL_UPSELL, null, null, LoadSceneMode.Additive);
            }
        }
    }
}
