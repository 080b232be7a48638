using System.Collections.Generic;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.MainMenu;
using TelraTia.BBDrift.Utilities.Animations;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using BBDrift.Scenes;
using Xunit;

namespace BBDrift.Tests
{
    /// <summary>Records what the flow tells its observers.</summary>
    internal class ActionRecorder : IObserver
    {
        public readonly List<string> Actions = new List<string>();

        public void OnNotify(ISubject aSubject, object aArgs)
        {
            Actions.Add((string)((Dictionary<string, object>)aArgs)["ACTION"]);
        }
    }

    /// <summary>The menu shell (screen flow and message boxes) and the boost tab, then the flow's rules.</summary>
    public class FlowTests : GameTest
    {
        private readonly ActionRecorder m_Recorder = new ActionRecorder();

        /// <summary>The boot scene's flow manager, run until its first screen is open.</summary>
        private FlowManager StartFlow()
        {
            FlowManager flow = BootScene.Build();
            flow.RegisterObserver(m_Recorder);
            Assert.True(StandIn.StepUntil(() => flow.CurrentView is CharacterSelectView && !flow.IsBusy, 20));
            return flow;
        }

        private static void Settle(FlowManager flow)
        {
            Assert.True(StandIn.StepUntil(() => !flow.IsBusy, 20));
        }

        [Fact]
        public void MenuShellMovesBetweenViewsAndAMessageBoxShowsItsTextThenClosesBack()
        {
            FlowManager flow = StartFlow();
            View characterSelect = flow.CurrentView;

            // The nav bar's missions button.
            PersistentObjectManager.Instance.PersistentNavBarUI.MissionButton.OnButtonFire();
            Settle(flow);
            Assert.IsType<MissionsView>(flow.CurrentView);
            Assert.Equal("MISSIONS", flow.CurrentView.Key);
            Assert.True(characterSelect == null);

            FlowManagerUtility.ShowMessageBox("No connection", new Dictionary<string, object> { { "TITLE", "Oops" } });
            Settle(flow);
            MessageBoxView box = Assert.IsType<MessageBoxView>(flow.CurrentView);
            Assert.Equal("Oops", box.transform.Find("m_TitleText").GetComponent<TextMeshPro>().text);
            Assert.Equal("No connection", box.transform.Find("m_MessageText").GetComponent<TextMeshPro>().text);

            box.GetComponentInChildren<ActionUIButton>().OnButtonFire();
            Settle(flow);
            Assert.IsType<MissionsView>(flow.CurrentView);
            Assert.True(box == null);
            Assert.Equal(new[] { "GO_TO_MISSIONS", "GO_TO_MESSAGE_BOX_POPUP", "CLOSE" }, m_Recorder.Actions.GetRange(2, 3));
        }

        [Fact]
        public void BootPlaysTheMovieBeforeCharacterSelect()
        {
            StartFlow();

            Assert.Equal(new[] { "PLAY_MOVIE", "GO_TO_CHARACTER_SELECT" }, m_Recorder.Actions);
        }

        [Fact]
        public void AnActionTheViewDoesNotHaveChangesNothing()
        {
            FlowManager flow = StartFlow();
            View view = flow.CurrentView;

            flow.TriggerAction("REVIVE_PLAYER");
            StandIn.Step(3);

            Assert.Same(view, flow.CurrentView);
            Assert.False(flow.IsBusy);
            Assert.Equal(2, m_Recorder.Actions.Count);
        }

        [Fact]
        public void TheFlowIsBusyDuringAChangeAndActionsTriggeredMeanwhileWaitTheirTurn()
        {
            FlowManager flow = StartFlow();

            flow.TriggerAction("GO_TO_MISSIONS");
            Assert.True(flow.IsBusy);
            flow.TriggerAction("GO_TO_CHARACTER_SELECT");
            StandIn.Step();
            Assert.True(flow.IsBusy);

            Settle(flow);
            Assert.IsType<CharacterSelectView>(flow.CurrentView);
            Assert.Equal(new[] { "GO_TO_MISSIONS", "GO_TO_CHARACTER_SELECT" }, m_Recorder.Actions.GetRange(2, 2));
        }

        [Fact]
        public void BackButtonRunsTheViewsHandlerElseTheDefaultAction()
        {
            FlowManager flow = StartFlow();
            flow.TriggerAction("GO_TO_MISSIONS");
            Settle(flow);

            int handled = 0;
            flow.OnBackButtonPressed = () => handled++;
            StandIn.PressKey(KeyCode.Escape);
            StandIn.Step();
            StandIn.ReleaseKey(KeyCode.Escape);
            Assert.Equal(1, handled);
            Assert.IsType<MissionsView>(flow.CurrentView);

            flow.OnBackButtonPressed = null;
            StandIn.PressKey(KeyCode.Escape);
            StandIn.Step();
            StandIn.ReleaseKey(KeyCode.Escape);
            Settle(flow);
            Assert.IsType<CharacterSelectView>(flow.CurrentView);
        }

        [Fact]
        public void PlaySpendsARunsFuelAndLoadsTheGameSceneElseOpensTheOutOfFuelPopup()
        {
            FlowManager flow = StartFlow();
            PlayerFunds.SpendCurrency<Fuel>("Test", PlayerFunds.GetAmount<Fuel>());

            ((CharacterSelectView)flow.CurrentView).OnPlayButtonClicked();
            Settle(flow);
            Assert.Equal("OUT_OF_FUEL_UPSELL_POPUP", flow.CurrentViewNode.Key);

            flow.TriggerAction("CLOSE");
            Settle(flow);
            PlayerFunds.GiveCurrency<Fuel>("Test", 2);
            ((CharacterSelectView)flow.CurrentView).OnPlayButtonClicked();
            Settle(flow);
            Assert.Equal(1, PlayerFunds.GetAmount<Fuel>());
            Assert.Equal("GAME_SCENE", flow.CurrentViewNode.Key);
            Assert.Null(flow.CurrentView);
            Assert.True(SceneManager.GetSceneByName("GameScene").isLoaded);

            // Leaving the run for the menus unloads the game scene.
            flow.TriggerAction("GO_TO_CHARACTER_SELECT");
            Settle(flow);
            Assert.IsType<CharacterSelectView>(flow.CurrentView);
            Assert.False(SceneManager.GetSceneByName("GameScene").isLoaded);
        }

        [Fact]
        public void BoostTabUpgradeSpendsItsPriceAndRaisesTheLevelElseGoesToTheStore()
        {
            FlowManager flow = StartFlow();
            flow.TriggerAction("GO_TO_BOOSTS");
            Settle(flow);
            BoostTab shown = flow.CurrentView.transform.Find("MAGNET_PICKUP").GetComponent<BoostTab>();
            Assert.Equal("Locked", shown.GetComponentsInChildren<AlriLix>()[1].CurrentSprite);

            // Magnet level 1 costs 500 coins.
            PlayerFunds.GiveCurrency<SoftCurrency>("Test", 600);
            FTUXUIButton upgrade = shown.transform.Find("m_UpgradeSCButton").GetComponent<FTUXUIButton>();
            upgrade.OnButtonFire();
            StandIn.Step(30);
            Assert.Equal(100, PlayerFunds.GetAmount<SoftCurrency>());
            Assert.Equal(1, BoostDataManager.Instance.PickupLevel(CarUtilities.ePickup.MAGNET_PICKUP));
            AlriLix[] sprites = shown.GetComponentsInChildren<AlriLix>();
            Assert.Equal(new[] { "Full", "Empty", "Empty" }, new[] { sprites[1].CurrentSprite, sprites[2].CurrentSprite, sprites[3].CurrentSprite });

            // Level 2 costs 1500: short of coins, the tab sends the player to the store with the amount needed.
            upgrade.OnButtonFire();
            Settle(flow);
            Assert.Equal(1, BoostDataManager.Instance.PickupLevel(CarUtilities.ePickup.MAGNET_PICKUP));
            Assert.IsType<CustomStoreView>(flow.CurrentView);
            Assert.Equal(1500, flow.CurrentView.Parameters["UPSELL_REQUIRED_SOFT_CURRENCY_KEY"]);
        }
    }
}
