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

    /// <summary>A screen that shows the parameters it was loaded with.</summary>
    internal class ParametersView : View
    {
        public Dictionary<string, object> Parameters
        {
            get { return m_Parameters; }
        }
    }

    /// <summary>Jobs 21 (menu shell: screen flow and message boxes) and 23 (boost tab), then the flow's rules.</summary>
    public class FlowTests : GameTest
    {
        private readonly ActionRecorder m_Recorder = new ActionRecorder();

        /// <summary>The boot scene's flow manager, run until its first screen is open.</summary>
        private FlowManager StartFlow()
        {
            Prefabs.RegisterCharacterSelect();
            FlowManager flow = new GameObject("FlowManager").AddComponent<FlowManager>();
            flow.RegisterObserver(m_Recorder);
            Assert.True(StandIn.StepUntil(() => flow.CurrentView is CharacterSelectView && !flow.IsBusy, 20));
            return flow;
        }

        private static void Settle(FlowManager flow)
        {
            Assert.True(StandIn.StepUntil(() => !flow.IsBusy, 20));
        }

        private static ActionUIButton ActionButton(GameObject parent, string action)
        {
            var button = new GameObject(action).AddComponent<ActionUIButton>();
            button.transform.SetParent(parent.transform);
            button.m_ActionKey = action;
            return button;
        }

        private static TextMeshPro AddText(GameObject parent, string field, MessageBoxView box)
        {
            var text = new GameObject(field).AddComponent<TextMeshPro>();
            text.transform.SetParent(parent.transform);
            TextMeshProBoundedText bounded = text.gameObject.AddComponent<TextMeshProBoundedText>();
            SetField(bounded, "m_TextMeshPro", text);
            SetField(box, field, bounded);
            return text;
        }

        [Fact]
        public void MenuShellMovesBetweenViewsAndAMessageBoxShowsItsTextThenClosesBack()
        {
            // The message-box popup's prefab: a title, a message and a CLOSE button.
            var prefab = new GameObject("MessageBox");
            prefab.SetActive(false);
            MessageBoxView boxPrefab = prefab.AddComponent<MessageBoxView>();
            AddText(prefab, "m_TitleText", boxPrefab);
            AddText(prefab, "m_MessageText", boxPrefab);
            ActionButton(prefab, "CLOSE");
            StandIn.RegisterResource("Prefabs/Views/MESSAGE_BOX_POPUP", prefab);

            FlowManager flow = StartFlow();
            View characterSelect = flow.CurrentView;

            // The nav bar's missions button.
            ActionButton(new GameObject("NavBar"), "GO_TO_MISSIONS").OnButtonFire();
            Settle(flow);
            Assert.IsType<MissionsView>(flow.CurrentView);
            Assert.Equal("MISSIONS", flow.CurrentView.Key);
            Assert.True(characterSelect == null);

            FlowManagerUtility.ShowMessageBox("No connection", new Dictionary<string, object> { { "TITLE", "Oops" } });
            Settle(flow);
            MessageBoxView box = Assert.IsType<MessageBoxView>(flow.CurrentView);
            TextMeshPro[] texts = box.GetComponentsInChildren<TextMeshPro>();
            Assert.Equal(new[] { "Oops", "No connection" }, new[] { texts[0].text, texts[1].text });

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
            var outOfFuel = new GameObject("OutOfFuel");
            outOfFuel.SetActive(false);
            outOfFuel.AddComponent<View>();
            StandIn.RegisterResource("Prefabs/Views/OUT_OF_FUEL_UPSELL_POPUP", outOfFuel);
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

        private static T AddChild<T>(GameObject parent, string name) where T : Component
        {
            var child = new GameObject(name).AddComponent<T>();
            child.transform.SetParent(parent.transform);
            return child;
        }

        [Fact]
        public void BoostTabUpgradeSpendsItsPriceAndRaisesTheLevelElseGoesToTheStore()
        {
            StandIn.RegisterResource("Atlases/Menu_Material", new Material(Shader.Find("AlriLix/Default")));
            var atlas = new GameObject("MenuAtlas").AddComponent<AlriLixAtlasData>();
            var resolution = new AtlasDataResolution(1f);
            foreach (string sprite in new[] { "Locked", "Empty", "Full", "Boost_Magnet" })
            {
                atlas.Sprites.Add(sprite);
                resolution.SpriteDataList.Add(sprite, new SpriteData { name = sprite, vertices = new Vector3[4], uvs = new Vector2[4], material = "Atlases/Menu_Material" });
            }
            atlas.Resolutions.Add(resolution);

            // The boosts screen's prefab with its magnet tab: icon, three notches, the soft-currency upgrade button.
            var prefab = new GameObject("Boosts");
            prefab.SetActive(false);
            BoostsView view = prefab.AddComponent<BoostsView>();
            BoostTab tab = AddChild<BoostTab>(prefab, "MagnetTab");
            var notches = new List<AlriLix>();
            foreach (string part in new[] { "Icon", "Notch1", "Notch2", "Notch3" })
            {
                AlriLix sprite = AddChild<AlriLix>(tab.gameObject, part);
                SetField(sprite, "m_AtlasData", atlas);
                notches.Add(sprite);
            }
            SetField(tab, "m_Type", CarUtilities.ePickup.MAGNET_PICKUP);
            TextMeshPro name = AddChild<TextMeshPro>(tab.gameObject, "Name");
            TextMeshProBoundedText boundedName = name.gameObject.AddComponent<TextMeshProBoundedText>();
            SetField(boundedName, "m_TextMeshPro", name);
            SetField(tab, "m_BoostName", boundedName);
            SetField(tab, "m_BoostIcon", notches[0]);
            SetField(tab, "m_Notches", notches.GetRange(1, 3));
            SetField(tab, "m_FullNotches", new[] { "Full" });
            SetField(tab, "m_EmptyNotch", "Empty");
            SetField(tab, "m_LockedNotch", "Locked");
            SetField(tab, "m_ParticleColors", new List<BoostTab.sParticleColor>());
            SetField(tab, "m_CostText", AddChild<TextMeshPro>(tab.gameObject, "Cost"));
            SetField(tab, "m_UpgradeSCButton", AddChild<FTUXUIButton>(tab.gameObject, "UpgradeSC"));
            SetField(tab, "m_UpgradeHCButton", AddChild<FTUXUIButton>(tab.gameObject, "UpgradeHC"));
            SetField(tab, "m_SoftCurrencyUpgradeVisuals", new GameObject("SCVisuals"));
            SetField(tab, "m_HardCurrencyUpgradeVisuals", new GameObject("HCVisuals"));
            SetField(tab, "m_UpgradeSCHintPulse", AddChild<PulseAlpha>(tab.gameObject, "SCHint"));
            SetField(tab, "m_UpgradeHCHintPulse", AddChild<PulseAlpha>(tab.gameObject, "HCHint"));
            SetField(view, "m_Tabs", new[] { tab });
            StandIn.RegisterResource("Prefabs/Views/BOOSTS", prefab);
            var store = new GameObject("Store");
            store.SetActive(false);
            store.AddComponent<ParametersView>();
            StandIn.RegisterResource("Prefabs/Views/STORE", store);

            FlowManager flow = StartFlow();
            flow.TriggerAction("GO_TO_BOOSTS");
            Settle(flow);
            BoostTab shown = flow.CurrentView.GetComponentInChildren<BoostTab>();
            Assert.Equal("Locked", shown.GetComponentsInChildren<AlriLix>()[1].CurrentSprite);

            // Magnet level 1 costs 500 coins.
            PlayerFunds.GiveCurrency<SoftCurrency>("Test", 600);
            FTUXUIButton upgrade = shown.GetComponentsInChildren<FTUXUIButton>()[0];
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
            ParametersView storeView = Assert.IsType<ParametersView>(flow.CurrentView);
            Assert.Equal(1500, storeView.Parameters["UPSELL_REQUIRED_SOFT_CURRENCY_KEY"]);
        }
    }
}
