using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TelraTia.BBDrift;
using TelraTia.BBDrift.BossLeaderboard;
using TelraTia.BBDrift.BossProgression;
using TelraTia.BBDrift.Crate;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.FTUX;
using TelraTia.BBDrift.TextUtilities;
using TelraTia.BBDrift.Timeline;
using TelraTia.BBDrift.Utilities.Cameras;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Timeline;
using BBDrift.Scenes;
using Xunit;
using static BBDrift.Scenes.Prefabs;

namespace BBDrift.Tests
{
    /// <summary>
    /// The menus' objects that the crate, event and leaderboard tests build as their prefabs hold them.
    /// </summary>
    internal static class MenuPrefabs
    {
        /// <summary>The persistent nav bar in the resources bundle, with its currency counters.</summary>
        public static void RegisterNavBar()
        {
            NavBarUI navBar = Prefab<NavBarUI>("PersistentNavBar");
            var audio = Child<UIAudioController>(navBar.gameObject, "Audio");
            audio.m_Clips.Add(new UIAudioController.ClipPathData { Type = UIAudioController.eAudioClipType.MAIN_MENU_MUSIC, Path = "Audio/MenuMusic" });
            SetField(navBar, "m_UIAudioController", audio);
            Fill(navBar, typeof(FuelCounter), typeof(SoftCurrencyCounter), typeof(HardCurrencyCounter), typeof(FuelTimerUI));
            StandIn.RegisterBundleAsset(PlayerScene.BUNDLE, "PersistentNavBar", navBar.gameObject);
        }

        /// <summary>A plain screen registered as the prefab of the flow's node.</summary>
        public static void RegisterPlainView(string key)
        {
            StandIn.RegisterResource("Prefabs/Views/" + key, Prefab<View>(key).gameObject);
        }

        /// <summary>The boot scene's flow manager, run until the character select is open.</summary>
        public static FlowManager StartFlow()
        {
            Prefabs.RegisterCharacterSelect();
            // A player past the onboarding, who got the first launch's funds.
            FTUXManager.Instance.SkipFTUX();
            FlowManager flow = new GameObject("FlowManager").AddComponent<FlowManager>();
            Assert.True(StandIn.StepUntil(() => flow.CurrentView is CharacterSelectView && !flow.IsBusy, 20));
            return flow;
        }

        public static void Settle(FlowManager flow)
        {
            Assert.True(StandIn.StepUntil(() => !flow.IsBusy, 30));
        }

        private static T State<T>(GameObject context, string id, string next, float crateTimeline = 0f, DirectorWrapMode mode = DirectorWrapMode.Hold) where T : CrateRewardState
        {
            T state = Child<T>(context, id);
            SetField(state, "m_StateId", id);
            SetField(state, "m_NextStateId", next);
            if (crateTimeline > 0f)
            {
                SetField(state, "m_CrateTimeline", Director(state.gameObject, "CrateTimeline", crateTimeline, mode));
            }
            return state;
        }

        /// <summary>
        /// The crate screen of FREE_CRATE: the view, its crate sequence with a step of each kind (the run bonus, the
        /// currencies added and the boost upgrade shown by icon steps), the reward icons, the tap-anywhere button and
        /// the screen's camera, whose shake the reveal starts. Each crate timeline lasts half a second; the idle one
        /// loops until the tap.
        /// </summary>
        public static void RegisterCrateScreen()
        {
            CrateRewardView view = Prefab<CrateRewardView>("FREE_CRATE");
            CrateRewardContext context = Child<CrateRewardContext>(view.gameObject, "Crate");
            SetField(view, "m_CrateRewardContext", context);

            CrateRewardIntroState intro = State<CrateRewardIntroState>(context.gameObject, eCrateRewardStateId.INTRO_STATE, eCrateRewardStateId.REVEAL_STATE);
            SetField(intro, "m_IntroTextSequence", PlayerScene.Timeline(0.5f));
            Fill(intro, typeof(TextOutline));
            CrateRewardRevealState reveal = State<CrateRewardRevealState>(context.gameObject, eCrateRewardStateId.REVEAL_STATE, eCrateRewardStateId.IDLE_STATE, 0.5f);
            SetField(reveal, "m_CameraShake", Child<CameraShakeController>(view.gameObject, "Camera"));
            Fill(State<CrateRewardIdleState>(context.gameObject, eCrateRewardStateId.IDLE_STATE, eCrateRewardStateId.OPENING_STATE, 1f, DirectorWrapMode.Loop));
            CrateRewardOpeningState opening = State<CrateRewardOpeningState>(context.gameObject, eCrateRewardStateId.OPENING_STATE, eCrateRewardStateId.RUN_BONUS_STATE);
            SetField(opening, "m_HideSequence", PlayerScene.Timeline(0.5f));
            Fill(opening);
            State<CrateRewardIconSequenceState>(context.gameObject, eCrateRewardStateId.RUN_BONUS_STATE, eCrateRewardStateId.ADD_CURRENCY_STATE, 0.5f);
            State<CrateRewardIconSequenceState>(context.gameObject, eCrateRewardStateId.ADD_CURRENCY_STATE, eCrateRewardStateId.BOOST_UPGRADE_STATE, 0.5f);
            State<CrateRewardIconSequenceState>(context.gameObject, eCrateRewardStateId.BOOST_UPGRADE_STATE, eCrateRewardStateId.END_STATE, 0.5f);
            State<CrateRewardEndState>(context.gameObject, eCrateRewardStateId.END_STATE, null, 0.5f);

            Transform left = Child<Transform>(context.gameObject, "LeftRevealExtent");
            left.position = new Vector3(-300f, 100f, 0f);
            Transform right = Child<Transform>(context.gameObject, "RightRevealExtent");
            right.position = new Vector3(300f, 100f, 0f);
            SetField(context, "m_LeftRevealExtent", left);
            SetField(context, "m_RightRevealExtent", right);
            SetField(context, "m_SkipButton", Child<UIButton>(view.gameObject, "TapAnywhere"));
            Fill(context, typeof(FreeCrateCurrencyRewardIcon), typeof(TimelineFade));
            // The crate's colour ramp and prefabs are left out: the crate keeps its one look.
            SetField(context, "m_CrateColorRamp", null);
            StandIn.RegisterResource("Prefabs/Views/FREE_CRATE", view.gameObject);
        }

        /// <summary>The crate sequence of the open crate screen.</summary>
        public static CrateRewardContext CrateSequence(FlowManager flow)
        {
            return ((CrateRewardView)flow.CurrentView).GetComponentInChildren<CrateRewardContext>();
        }

        public static void Tap(FlowManager flow)
        {
            flow.CurrentView.transform.Find("TapAnywhere").GetComponent<UIButton>().OnButtonFire();
        }
    }

    /// <summary>
    /// Jobs 29 (a crate opened and its reward given) and 31 (the boss leaderboard), and the crate sequence's rules.
    /// </summary>
    public class CrateTests : GameTest
    {
        private static Dictionary<string, object> BossCrate(CrateConfig.sRewardInfo reward)
        {
            return new Dictionary<string, object>
            {
                { "RewardInfo", new List<CrateConfig.sRewardInfo> { reward } },
                { "CrateVisual", new List<CrateConfig.VisualType> { CrateConfig.VisualType.DECEPTICON } },
            };
        }

        /// <summary>
        /// The run's end after a boss: the flow is in the game scene and the game-over controller opens the boss's
        /// crate, with the coins the run collected as its bonus (already in the wallet).
        /// </summary>
        private static FlowManager OpenBossCrate(CrateConfig.sRewardInfo reward)
        {
            MenuPrefabs.RegisterNavBar();
            MenuPrefabs.RegisterCrateScreen();
            MenuPrefabs.RegisterPlainView("BOSS_LEADERBOARD");
            FlowManager flow = MenuPrefabs.StartFlow();
            flow.TriggerAction("GO_TO_GAME_SCENE");
            MenuPrefabs.Settle(flow);

            flow.TriggerAction("FREE_CRATE", BossCrate(reward), null, LoadSceneMode.Additive);
            MenuPrefabs.Settle(flow);
            return flow;
        }

        [Fact]
        public void FreeCrateRunsItsStepsThenAddsTheRewardToTheFundsOnce()
        {
            FlowManager flow = OpenBossCrate(new CrateConfig.sRewardInfo(10, 500, 1, CarUtilities.ePickup.NONE, CrateConfig.eCrateType.BOSS, 40, 0));
            int hardCurrency = PlayerFunds.GetAmount<HardCurrency>();
            int softCurrency = PlayerFunds.GetAmount<SoftCurrency>();
            int fuel = PlayerFunds.GetAmount<Fuel>();
            CrateRewardContext crate = MenuPrefabs.CrateSequence(flow);
            NavBarUI navBar = PersistentObjectManager.Instance.PersistentNavBarUI;

            var steps = new List<string>();
            for (int frame = 0; frame < 300 && flow.CurrentViewNode.Key == "FREE_CRATE"; frame++)
            {
                string step = crate != null && crate.CurrentState != null ? crate.CurrentState.StateId : null;
                if (step != null && (steps.Count == 0 || steps[steps.Count - 1] != step))
                {
                    steps.Add(step);
                    // The player taps the idle crate once its text shows.
                    if (step == eCrateRewardStateId.IDLE_STATE)
                    {
                        StandIn.Step(20);
                        MenuPrefabs.Tap(flow);
                    }
                }
                StandIn.Step();
            }

            Assert.Equal(new[]
            {
                "INTRO_STATE", "REVEAL_STATE", "IDLE_STATE", "OPENING_STATE", "RUN_BONUS_STATE", "ADD_CURRENCY_STATE", "BOOST_UPGRADE_STATE", "END_STATE",
            }, steps);
            // The run's bonus is shown with the crate's coins but was already in the wallet.
            Assert.Equal(hardCurrency + 10, PlayerFunds.GetAmount<HardCurrency>());
            Assert.Equal(softCurrency + 500, PlayerFunds.GetAmount<SoftCurrency>());
            Assert.Equal(fuel + 1, PlayerFunds.GetAmount<Fuel>());
            Assert.Equal((softCurrency + 500).FormatAmount(), navBar.SoftCurrencyCounter.transform.Find("m_AmountText").GetComponent<TextMeshPro>().text);
            MenuPrefabs.Settle(flow);
            Assert.Equal("BOSS_LEADERBOARD", flow.CurrentViewNode.Key);
            StandIn.Step(30);
            Assert.Equal(softCurrency + 500, PlayerFunds.GetAmount<SoftCurrency>());
        }

        [Fact]
        public void TapsAndTheBackButtonSkipTheStepsAndTheOpeningShowsTheWholeAmounts()
        {
            FlowManager flow = OpenBossCrate(new CrateConfig.sRewardInfo(10, 500, 0, CarUtilities.ePickup.NONE, CrateConfig.eCrateType.BOSS, 40, 0));
            CrateRewardContext crate = MenuPrefabs.CrateSequence(flow);
            int softCurrency = PlayerFunds.GetAmount<SoftCurrency>();
            Assert.True(StandIn.StepUntil(() => crate.CurrentState.StateId == eCrateRewardStateId.REVEAL_STATE, 60));

            // Two icons (no fuel) start halfway between the middle and each side.
            FreeCrateCurrencyRewardIcon[] icons = crate.GetComponentsInChildren<FreeCrateCurrencyRewardIcon>(true);
            MenuPrefabs.Tap(flow);
            Assert.Equal(eCrateRewardStateId.IDLE_STATE, crate.CurrentState.StateId);
            StandIn.PressKey(KeyCode.Escape);
            StandIn.Step();
            StandIn.ReleaseKey(KeyCode.Escape);
            Assert.Equal(eCrateRewardStateId.OPENING_STATE, crate.CurrentState.StateId);
            StandIn.Step();
            Assert.Equal(new Vector3(-150f, 100f, 0f), icons[1].transform.position);
            Assert.Equal(new Vector3(150f, 100f, 0f), icons[0].transform.position);

            // Skipping the opening hides the crate and shows the coins with the run's bonus at once.
            MenuPrefabs.Tap(flow);
            Assert.Equal(eCrateRewardStateId.ADD_CURRENCY_STATE, crate.CurrentState.StateId);
            Assert.Equal(540.FormatAmount(), icons[1].GetComponentInChildren<TextMeshPro>().text);
            Assert.True(crate.CrateAnimator.transform.localPosition.y > 1000f);
            MenuPrefabs.Tap(flow);
            Assert.Equal(eCrateRewardStateId.BOOST_UPGRADE_STATE, crate.CurrentState.StateId);
            MenuPrefabs.Tap(flow);
            Assert.Equal(eCrateRewardStateId.END_STATE, crate.CurrentState.StateId);

            Assert.True(StandIn.StepUntil(() => flow.CurrentViewNode.Key == "BOSS_LEADERBOARD", 120));
            Assert.Equal(softCurrency + 500, PlayerFunds.GetAmount<SoftCurrency>());
        }

        #region Job 31: the boss leaderboard

        private static readonly string[] PANEL_SEQUENCES =
        {
            "InactiveState", "ActiveState", "DefeatedState", "ToDefeatedState", "ToDefeatedTransition", "ToNextActiveTransition",
        };

        /// <summary>A boss's panel of the ladder, its looks played by timelines named after them.</summary>
        private static BossLeaderboardScrollDataItem BossPanelPrefab(string name, AlriLixAtlasData portraits)
        {
            BossLeaderboardScrollDataItem item = Prefabs.Prefab<BossLeaderboardScrollDataItem>(name);
            item.gameObject.AddComponent<BoxCollider>();
            BossLeaderboardPanel panel = Prefabs.Child<BossLeaderboardPanel>(item.gameObject, "Panel");
            foreach (string sequence in PANEL_SEQUENCES)
            {
                TimelineAsset timeline = PlayerScene.Timeline(1f);
                timeline.name = sequence;
                Prefabs.SetField(panel, "m_" + sequence, timeline);
            }
            AlriLix portrait = Prefabs.Child<AlriLix>(panel.gameObject, "m_Portrait");
            portrait.gameObject.AddComponent<MeshFilter>();
            portrait.MeshRenderer.sharedMaterial = new Material(Shader.Find("AlriLix/Default"));
            Prefabs.SetField(portrait, "m_AtlasData", portraits);
            Prefabs.SetField(panel, "m_Portrait", portrait);
            Prefabs.SetField(item, "m_BossPanel", panel);
            Prefabs.Fill(panel, typeof(TextOutline));
            // The panel's crate sprites are left out.
            foreach (string crate in new[] { "m_CrateSpriteA", "m_CrateSpriteB", "m_CrateSpriteC", "m_CrateLogoSprite", "m_CrateGlowSprite" })
            {
                Prefabs.SetField(panel, crate, null);
            }
            return item;
        }

        /// <summary>The boss leaderboard of BOSS_LEADERBOARD: the sequencer, the vertical ladder and the panels' prefabs.</summary>
        private static void RegisterLeaderboard()
        {
            var portraits = new GameObject("Portraits").AddComponent<AlriLixAtlasData>();
            var resolution = new AtlasDataResolution(1f);
            foreach (string boss in new[] { "Chopper", "Onslaught", "Seeker", "Megatron" })
            {
                portraits.Sprites.Add(boss + "_Portrait");
                resolution.SpriteDataList.Add(boss + "_Portrait", new SpriteData { name = boss + "_Portrait", vertices = new Vector3[4], uvs = new Vector2[4], indices = new[] { 0, 1, 2 } });
            }
            portraits.Resolutions.Add(resolution);

            BossLeaderboardView view = Prefabs.Prefab<BossLeaderboardView>("BOSS_LEADERBOARD");
            BossLeaderboardSequencer sequencer = Prefabs.Child<BossLeaderboardSequencer>(view.gameObject, "Sequencer");
            var scroller = Prefabs.Child<BossLeaderboardScrollItemController>(sequencer.gameObject, "Ladder");
            scroller.FixedPadding = 300f;
            Prefabs.SetField(scroller, "m_Axis", ScrollItemController.eScrollAxis.VERTICAL);
            Prefabs.Fill(scroller);
            Prefabs.SetField(sequencer, "m_ScrollItemController", scroller);
            Prefabs.SetField(sequencer, "m_BossPanelPrefab", BossPanelPrefab("BossPanel", portraits));
            Prefabs.SetField(sequencer, "m_FinalBossPanelPrefa", BossPanelPrefab("FinalBossPanel", portraits));
            Prefabs.SetField(sequencer, "m_ScrollerIntro", PlayerScene.Timeline(0.5f));
            Prefabs.Fill(sequencer);
            Prefabs.SetField(view, "m_Sequencer", sequencer);
            StandIn.RegisterResource("Prefabs/Views/BOSS_LEADERBOARD", view.gameObject);
        }

        /// <summary>Waits for the panel to play the sequence, then plays the part of its timeline that animates the panel.</summary>
        private static void PlaySequence(BossLeaderboardPanel panel, string sequence)
        {
            PlayableDirector director = panel.transform.Find("m_Director").GetComponent<PlayableDirector>();
            Assert.True(StandIn.StepUntil(() => director.playableAsset.name == sequence, 300));
            Prefabs.SetField(panel, "m_Animating", true);
            StandIn.Step();
            Prefabs.SetField(panel, "m_Animating", false);
            StandIn.Step();
        }

        [Fact]
        public void TheLadderShowsTheBossesInOrderThenADefeatPassesToTheNextBossAndGoesToTheCrate()
        {
            MenuPrefabs.RegisterNavBar();
            MenuPrefabs.RegisterCrateScreen();
            RegisterLeaderboard();
            FlowManager flow = MenuPrefabs.StartFlow();
            // Chopper was beaten and shown before; Onslaught has just been beaten, as the game over after its fight saves.
            BossData[] bosses = BossDataManager.Instance.GetAllBossDatas();
            bosses[0].UpdateState(BossData.eBossState.DEFEATED);
            bosses[0].UpdatePreviousState();
            bosses[1].UpdateState(BossData.eBossState.DEFEATED);
            SaveManager.Instance.Save("BossSequenceToShow", true);
            SaveManager.Instance.Save("LastDefeatedBoss", bosses[1].BossName);

            flow.TriggerAction("GO_TO_BOSS_LEADERBOARD");
            MenuPrefabs.Settle(flow);
            BossLeaderboardPanel[] panels = flow.CurrentView.GetComponentsInChildren<BossLeaderboardPanel>();
            Func<string[]> ladder = () => Array.ConvertAll(panels, panel => panel.Data.BossName + " " + panel.transform.Find("m_Director").GetComponent<PlayableDirector>().playableAsset.name);
            Assert.Equal(new[] { "Megatron InactiveState", "Seeker InactiveState", "Onslaught ToDefeatedState", "Chopper DefeatedState" }, ladder());

            // Once the ladder is at the beaten boss its defeat plays, then the next boss comes up.
            PlaySequence(panels[2], "ToDefeatedTransition");
            PlaySequence(panels[1], "ToNextActiveTransition");
            Assert.Equal(new[] { "Megatron InactiveState", "Seeker ToNextActiveTransition", "Onslaught ToDefeatedTransition", "Chopper DefeatedState" }, ladder());
            Assert.False(SaveManager.Instance.Load("BossSequenceToShow", true));
            Assert.Equal(BossData.eBossState.DEFEATED, bosses[1].PreviousState);

            // The sequence's timeline signals the crate, which has none to open and goes back to the character select.
            flow.CurrentView.GetComponentInChildren<BossLeaderboardSequencer>().SendMessage("GoToCrate");
            Assert.True(StandIn.StepUntil(() => flow.CurrentViewNode.Key == "FREE_CRATE", 10));
            MenuPrefabs.Settle(flow);
            Assert.IsType<CharacterSelectView>(flow.CurrentView);
        }

        #endregion
    }
}
