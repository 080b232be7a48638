using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Currencies;
using UnityEngine.SceneManagement;

namespace TelraTia.BBDrift
{
    /// <summary>
    /// The character-select screen, home of the menus. Play spends a run's fuel and goes to the game scene; short of
    /// fuel, it opens the out-of-fuel popup instead.
    /// </summary>
    public class CharacterSelectView : View
    {
        private const string RUN_FUEL_LOCATION = "Run";

        /// <summary>
        /// Set while a rewarded ad of a popup is under way: a failed ad is then told to the player.
        /// </summary>
        public static bool ShouldShowErrorOnAdFail { get; set; }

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
