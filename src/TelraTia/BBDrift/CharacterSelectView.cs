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
    /// screen gets the focus back. It hands the onboarding's handler the events of the screen: an upgrade bought, the
    /// scroller's snap, the narrative popup opened, a popup closed back to the screen (the step is set again), and
    /// the forced character upsell accepted (YES), whose character is then bought and unlocked.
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

        [SerializeField]
        private ScrollItemController m_ScrollItemController;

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
        /// Starts the onboarding's step for this screen, over the persistent nav bar, and listens to the stat display,
        /// the scroller and the flow for it.
        /// </summary>
        protected override void OnViewOpened()
        {
            base.OnViewOpened();
            m_FTUXHandler.Init(SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI, m_StatDisplay);
            m_StatDisplay.m_OnUpgradePurchased = m_FTUXHandler.OnUpgradePurchased;
            m_ScrollItemController.RegisterObserver(this);
            FlowManager.Instance.RegisterObserver(this);
        }

        protected override void OnViewClosed()
        {
            base.OnViewClosed();
            FlowManager.Instance.UnregisterObserver(this);
        }

        /// <summary>
        /// Tells the onboarding's handler of the scroller's snap and of the flow's actions over the screen.
        /// </summary>
        public override void OnNotify(ISubject subject, object args)
        {
            base.OnNotify(subject, args);

            if (args is BaseItemController.eNotifyState.ITEM_SNAPPED)
            {
                m_FTUXHandler.OnScrollerSnap();
            }
            else if (args is Dictionary<string, object> flowArgs)
            {
                string action = (string)flowArgs["ACTION"];
                if (action == FlowManagerUtility.GO_TO_NARRATIVE_POPUP)
                {
                    m_FTUXHandler.OnNarrativeStarted();
                }
                else if (action == FlowManagerUtility.YES)
                {
                    m_StatDisplay.m_OnUnlockSequenceDone = m_FTUXHandler.OnUnlockSequenceDone;
                    m_FTUXHandler.ForceUnlockSecondCharacter();
                }
                else if (action == FlowManagerUtility.CLOSE && FlowManager.Instance.CurrentView == this)
                {
                    m_FTUXHandler.RefreshFTUX();
                }
            }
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
