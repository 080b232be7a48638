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
    /// The menus' flow that the crate, event and leaderboard tests play, on the prefabs of host/Scenes.
    /// </summary>
    internal static class MenuFlow
    {
        /// <summary>The boot scene's flow manager, run until the character select is open.</summary>
        public static FlowManager StartFlow()
        {
            // A player past the onboarding, who got the first launch's funds.
            FTUXManager.Instance.SkipFTUX();
            FlowManager flow = BootScene.Build();
            Assert.True(StandIn.StepUntil(() => flow.CurrentView is CharacterSelectView && !flow.IsBusy, 20));
            return flow;
        }

        public static void Settle(FlowManager flow)
        {
            Assert.True(StandIn.StepUntil(() => !flow.IsBusy, 30));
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
    /// A crate opened and its reward given, the boss leaderboard, and the crate sequence's rules.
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
            FlowManager flow = MenuFlow.StartFlow();
            flow.TriggerAction("GO_TO_GAME_SCENE");
            MenuFlow.Settle(flow);

            flow.TriggerAction("FREE_CRATE", BossCrate(reward), null, LoadSceneMode.Additive);
            MenuFlow.Settle(flow);
            return flow;
        }

        [Fact]
        public void FreeCrateRunsItsStepsThenAddsTheRewardToTheFundsOnce()
        {
            FlowManager flow = OpenBossCrate(new CrateConfig.sRewardInfo(10, 500, 1, CarUtilities.ePickup.NONE, CrateConfig.eCrateType.BOSS, 40, 0));
            int hardCurrency = PlayerFunds.GetAmount<HardCurrency>();
            int softCurrency = PlayerFunds.GetAmount<SoftCurrency>();
            int fuel = PlayerFunds.GetAmount<Fuel>();
            CrateRewardContext crate = MenuFlow.CrateSequence(flow);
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
                        MenuFlow.Tap(flow);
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
            MenuFlow.Settle(flow);
            Assert.Equal("BOSS_LEADERBOARD", flow.CurrentViewNode.Key);
            StandIn.Step(30);
            Assert.Equal(softCurrency + 500, PlayerFunds.GetAmount<SoftCurrency>());
        }

        [Fact]
        public void TapsAndTheBackButtonSkipTheStepsAndTheOpeningShowsTheWholeAmounts()
        {
            FlowManager flow = OpenBossCrate(new CrateConfig.sRewardInfo(10, 500, 0, CarUtilities.ePickup.NONE, CrateConfig.eCrateType.BOSS, 40, 0));
            CrateRewardContext crate = MenuFlow.CrateSequence(flow);
            int softCurrency = PlayerFunds.GetAmount<SoftCurrency>();
            Assert.True(StandIn.StepUntil(() => crate.CurrentState.StateId == eCrateRewardStateId.REVEAL_STATE, 60));

            // Two icons (no fuel) start halfway between the middle and each side.
            FreeCrateCurrencyRewardIcon[] icons = crate.GetComponentsInChildren<FreeCrateCurrencyRewardIcon>(true);
            MenuFlow.Tap(flow);
            Assert.Equal(eCrateRewardStateId.IDLE_STATE, crate.CurrentState.StateId);
            StandIn.PressKey(KeyCode.Escape);
            StandIn.Step();
            StandIn.ReleaseKey(KeyCode.Escape);
            Assert.Equal(eCrateRewardStateId.OPENING_STATE, crate.CurrentState.StateId);
            StandIn.Step();
            Assert.Equal(new Vector3(-150f, 100f, 0f), icons[1].transform.position);
            Assert.Equal(new Vector3(150f, 100f, 0f), icons[0].transform.position);

            // Skipping the opening hides the crate and shows the coins with the run's bonus at once.
            MenuFlow.Tap(flow);
            Assert.Equal(eCrateRewardStateId.ADD_CURRENCY_STATE, crate.CurrentState.StateId);
            Assert.Equal(540.FormatAmount(), icons[1].GetComponentInChildren<TextMeshPro>().text);
            Assert.True(crate.CrateAnimator.transform.localPosition.y > 1000f);
            MenuFlow.Tap(flow);
            Assert.Equal(eCrateRewardStateId.BOOST_UPGRADE_STATE, crate.CurrentState.StateId);
            MenuFlow.Tap(flow);
            Assert.Equal(eCrateRewardStateId.END_STATE, crate.CurrentState.StateId);

            Assert.True(StandIn.StepUntil(() => flow.CurrentViewNode.Key == "BOSS_LEADERBOARD", 120));
            Assert.Equal(softCurrency + 500, PlayerFunds.GetAmount<SoftCurrency>());
        }

        #region The boss leaderboard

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
            FlowManager flow = MenuFlow.StartFlow();
            // Chopper was beaten and shown before; Onslaught has just been beaten, as the game over after its fight saves.
            BossData[] bosses = BossDataManager.Instance.GetAllBossDatas();
            bosses[0].UpdateState(BossData.eBossState.DEFEATED);
            bosses[0].UpdatePreviousState();
            bosses[1].UpdateState(BossData.eBossState.DEFEATED);
            SaveManager.Instance.Save("BossSequenceToShow", true);
            SaveManager.Instance.Save("LastDefeatedBoss", bosses[1].BossName);

            flow.TriggerAction("GO_TO_BOSS_LEADERBOARD");
            MenuFlow.Settle(flow);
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
            MenuFlow.Settle(flow);
            Assert.IsType<CharacterSelectView>(flow.CurrentView);
        }

        #endregion
    }
}
