using System.Collections.Generic;
using System.Linq;
using TelraTia.BBDrift;
using TelraTia.BBDrift.BossProgression;
using TelraTia.BBDrift.Character;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.FTUX;
using TMPro;
using UnityEngine;
using BBDrift.Scenes;
using Xunit;

namespace BBDrift.Tests
{
    /// <summary>
    /// The character select (choose, preview, upgrade) and the onboarding (the narrative over the character
    /// select, the forced upgrades and the forced purchase of a second character with free crystals), then the rules
    /// they rest on: the forced character offered once affordable, the saved choice, and the unlock that waits for the
    /// screen's focus.
    /// </summary>
    public class CharacterSelectTests : GameTest
    {
        private readonly ActionRecorder m_Recorder = new ActionRecorder();

        #region Helpers

        /// <summary>The boot scene's flow, run until the character select is open.</summary>
        private FlowManager StartFlow()
        {
            FlowManager flow = BootScene.Build();
            flow.RegisterObserver(m_Recorder);
            Assert.True(StandIn.StepUntil(() => flow.CurrentView is CharacterSelectView && !flow.IsBusy, 20));
            return flow;
        }

        private static void Settle(FlowManager flow)
        {
            Assert.True(StandIn.StepUntil(() => !flow.IsBusy, 60));
        }

        private static StatBarHandler StatBar(View view, CarUtilities.eStat stat)
        {
            return view.GetComponentsInChildren<StatBarHandler>().First(bar => bar.GetComponentInChildren<StatRow>().StatType == stat);
        }

        private static int LitNotches(StatBarHandler bar)
        {
            return bar.GetComponentInChildren<StatRow>().transform.Cast<Transform>().Count(child => child.name.StartsWith("Notch") && child.gameObject.activeSelf);
        }

        private static string Cost(StatBarHandler bar)
        {
            return bar.transform.Find("m_PurchasableStateCost").GetComponent<TextMeshPro>().text;
        }

        private static void Upgrade(StatBarHandler bar)
        {
            bar.transform.Find("m_UpgradeButton").GetComponent<UIButton>().OnButtonFire();
        }

        /// <summary>A new player who has played the onboarding's first three loops and beaten the first boss.</summary>
        private static void ReachTheFourthLoop()
        {
            FTUXManager.Instance.CompletedPhase(eFTUXStateId.FIRST_LOOP_STATE);
            FTUXManager.Instance.CompletedPhase(eFTUXStateId.SECOND_LOOP_STATE);
            FTUXManager.Instance.CompletedPhase(eFTUXStateId.THIRD_LOOP_STATE);
            BossDataManager.Instance.GetBossAtDifficulty(1).UpdateState(BossData.eBossState.DEFEATED);
        }

        /// <summary>Whether the onboarding's highlighter holds the part in front of its touch blocker.</summary>
        private static bool IsHighlighted(Component part)
        {
            return part.transform.position.z == ServiceLocator.Highlighter.transform.Find("m_TouchBlocker").position.z - 3f;
        }

        /// <summary>
        /// Swipes the character select's touch area from right to left, a slow swipe a character, until the character
        /// is in focus, as a player does.
        /// </summary>
        private static void ScrollTo(View view, CarUtilities.eCars car)
        {
            ScrollItemController scroller = view.GetComponentInChildren<ScrollItemController>();
            for (int swipes = 0; scroller.GetSelectedComponent().ItemId != car.ToString(); swipes++)
            {
                Assert.True(swipes < 10);
                var position = new Vector2(Screen.width * 0.3f, Screen.height / 2f);
                var step = new Vector2(-10f, 0f);
                StandIn.SetTouches(new Touch { fingerId = 2, position = position, phase = TouchPhase.Began });
                StandIn.Step();
                for (int i = 0; i < 20; i++)
                {
                    position += step;
                    StandIn.SetTouches(new Touch { fingerId = 2, position = position, deltaPosition = step, phase = TouchPhase.Moved });
                    StandIn.Step();
                }
                StandIn.SetTouches(new Touch { fingerId = 2, position = position, phase = TouchPhase.Ended });
                StandIn.Step();
                StandIn.SetTouches();
                Assert.True(StandIn.StepUntil(() => !scroller.IsScrolling, 60));
            }
            StandIn.Step();
        }

        #endregion

        #region Character select

        [Fact]
        public void ScrollingSelectsACarAndShowsItsStatsAndAnUpgradeSpendsCoinsElseGoesToTheStore()
        {
            FTUXManager.Instance.SkipFTUX();
            PlayerCarsDataManager.Instance.UnlockCar(CarUtilities.eCars.BUMBLEBEE, false);
            PlayerCarsDataManager.Instance.UnlockCar(CarUtilities.eCars.CAMARO, false);
            FlowManager flow = StartFlow();
            View view = flow.CurrentView;

            ScrollTo(view, CarUtilities.eCars.CAMARO);
            Assert.Equal("CAMARO", SaveManager.Instance.Load(StatDisplay.PREVIOUS_SELECTED_CHARACTER_KEY, string.Empty));
            StatBarHandler blaster = StatBar(view, CarUtilities.eStat.BLASTER);
            Assert.Equal(1, LitNotches(blaster));
            Assert.Equal("100", Cost(blaster));

            // The blaster's first upgrade costs 100 coins.
            PlayerFunds.GiveCurrency<SoftCurrency>("Test", 120);
            Upgrade(blaster);
            Assert.Equal(20, PlayerFunds.GetAmount<SoftCurrency>());
            Assert.Equal(1, PlayerCarsDataManager.Instance.StatLevel(CarUtilities.eCars.CAMARO, CarUtilities.eStat.BLASTER));
            Assert.Equal(2, LitNotches(blaster));
            Assert.Equal("150", Cost(blaster));

            // The next costs 150: short of coins, the bar refuses it and sends the player to the store with the amount
            // needed.
            Upgrade(blaster);
            Assert.Equal(20, PlayerFunds.GetAmount<SoftCurrency>());
            Assert.Equal(1, PlayerCarsDataManager.Instance.StatLevel(CarUtilities.eCars.CAMARO, CarUtilities.eStat.BLASTER));
            Settle(flow);
            Assert.IsType<CustomStoreView>(flow.CurrentView);
            Assert.Equal(150, flow.CurrentView.Parameters["UPSELL_REQUIRED_SOFT_CURRENCY_KEY"]);

            // Back without buying: no upgrade (the store, closed unpaid, offers the starter pack). Back with the coins
            // bought: the upgrade waiting for them is made.
            flow.TriggerAction("GO_TO_CHARACTER_SELECT");
            Settle(flow);
            Assert.Equal(1, PlayerCarsDataManager.Instance.StatLevel(CarUtilities.eCars.CAMARO, CarUtilities.eStat.BLASTER));
            Assert.IsType<StarterPackUpsellPopup>(flow.CurrentView);
            flow.TriggerAction("CLOSE");
            Settle(flow);
            Upgrade(StatBar(flow.CurrentView, CarUtilities.eStat.BLASTER));
            Settle(flow);
            PlayerFunds.GiveCurrency<SoftCurrency>("Test", 200);
            flow.TriggerAction("GO_TO_CHARACTER_SELECT");
            Settle(flow);
            Assert.Equal(2, PlayerCarsDataManager.Instance.StatLevel(CarUtilities.eCars.CAMARO, CarUtilities.eStat.BLASTER));
            Assert.Equal(70, PlayerFunds.GetAmount<SoftCurrency>());
        }

        #endregion

        #region Onboarding

        [Fact]
        public void InTheOnboardingsFourthLoopTheCharacterSelectOpensTheNarrativeOnceAfterTheFirstBoss()
        {
            ReachTheFourthLoop();
            FTUXManager ftux = FTUXManager.Instance;
            FlowManager flow = StartFlow();

            // Once the nav bar is in, the onboarding's step for the screen opens the narrative over it.
            Assert.True(StandIn.StepUntil(() => flow.CurrentView is NarrativePopupView && !flow.IsBusy, 120));
            Assert.Equal(new[] { "PLAY_MOVIE", "GO_TO_CHARACTER_SELECT", "GO_TO_NARRATIVE_POPUP" }, m_Recorder.Actions);

            // It plays to its end and closes, saved as seen; the forced purchase of a second character follows.
            Assert.True(StandIn.StepUntil(() => flow.CurrentView is FreeHardCurrencyPopupView && !flow.IsBusy, 120));
            Assert.True(SaveManager.Instance.FTUXHasSeenNarrative);

            // Past the onboarding, the character select opens it no more (the player has a second character: with one,
            // the onboarding's forced purchase of a second would follow).
            ftux.SkipFTUX();
            PlayerCarsDataManager.Instance.UnlockCar(CarUtilities.eCars.CAMARO, false);
            flow.TriggerAction("CLOSE");
            Settle(flow);
            flow.TriggerAction("GO_TO_MISSIONS");
            Settle(flow);
            flow.TriggerAction("GO_TO_CHARACTER_SELECT");
            Settle(flow);
            StandIn.Step(120);
            Assert.IsType<CharacterSelectView>(flow.CurrentView);
            Assert.Single(m_Recorder.Actions, "GO_TO_NARRATIVE_POPUP");
        }

        [Fact]
        public void TheOnboardingForcesTheUpgradesThenTheSecondCharactersPurchaseWithFreeCrystals()
        {
            // The onboarding's third loop: its missions are the upgrades of the blaster and of the armour.
            FTUXManager ftux = FTUXManager.Instance;
            ftux.CompletedPhase(eFTUXStateId.FIRST_LOOP_STATE);
            ftux.CompletedPhase(eFTUXStateId.SECOND_LOOP_STATE);
            PlayerCarsDataManager.Instance.UnlockCar(CarUtilities.eCars.BUMBLEBEE, false);
            PlayerFunds.GiveCurrency<SoftCurrency>("Test", 250);
            FlowManager flow = StartFlow();
            Assert.True(StandIn.StepUntil(() => MissionDataManager.Instance.Missions[1] != null, 10));
            View view = flow.CurrentView;
            StatBarHandler blaster = StatBar(view, CarUtilities.eStat.BLASTER);
            StatBarHandler armour = StatBar(view, CarUtilities.eStat.HEALTH);

            // The blaster's upgrade completes its mission: the armour's bar is highlighted next, then its upgrade ends
            // the step.
            Upgrade(blaster);
            Assert.True(MissionDataManager.Instance.Missions[0].IsCompleted);
            Assert.True(IsHighlighted(armour));
            Upgrade(armour);
            Assert.True(ftux.UpgradeMissionsCompleted);
            Assert.False(IsHighlighted(armour));

            // The fourth loop, after the first boss: the screen opens the free crystals popup, whose button gives the
            // forced character's price once; the character's upsell follows.
            ReachTheFourthLoop();
            SaveManager.Instance.FTUXHasSeenNarrative = true;
            int crystals = PlayerFunds.GetAmount<HardCurrency>();
            flow.TriggerAction("GO_TO_CHARACTER_SELECT");
            Assert.True(StandIn.StepUntil(() => flow.CurrentView is FreeHardCurrencyPopupView && !flow.IsBusy, 120));
            flow.CurrentView.GetComponentInChildren<UIButton>().OnButtonFire();
            Settle(flow);
            Assert.Equal(crystals + 250, PlayerFunds.GetAmount<HardCurrency>());
            Assert.True(SaveManager.Instance.FTUXhasReceivedSecondCharCurrency);
            Assert.IsType<UpSellCharacterView>(flow.CurrentView);

            // Yes: the scroller goes to Arcee and the buy button is highlighted; the purchase spends the crystals and its
            // unlock ends the step.
            flow.TriggerAction("YES");
            Settle(flow);
            view = flow.CurrentView;
            ScrollItemController scroller = view.GetComponentInChildren<ScrollItemController>();
            Assert.True(StandIn.StepUntil(() => !scroller.IsScrolling, 60));
            Assert.Equal("ARCEE", scroller.GetSelectedComponent().ItemId);
            Transform buy = view.GetComponentInChildren<StatDisplay>().transform.Find("m_BuyButton");
            Assert.True(IsHighlighted(buy));
            buy.GetComponent<UIButton>().OnButtonFire();
            Assert.True(PlayerCarsDataManager.Instance.HasUnlockedCharacter(PlayerCarsDataManager.Instance.GetCarData(CarUtilities.eCars.ARCEE)));
            Assert.Equal(crystals, PlayerFunds.GetAmount<HardCurrency>());
            StandIn.Step(60);
            Assert.False(IsHighlighted(buy));
            Assert.Single(m_Recorder.Actions, "GO_TO_FREE_HARD_CURRENCY_POPUP");
        }

        #endregion

        #region Rules

        [Fact]
        public void OnAFirstLaunchTheOnboardingsFirstLoopOpensNoNarrative()
        {
            FlowManager flow = StartFlow();
            StandIn.Step(120);

            Assert.True(FTUXManager.Instance.IsFirstLoop);
            Assert.IsType<CharacterSelectView>(flow.CurrentView);
            Assert.Equal(new[] { "PLAY_MOVIE", "GO_TO_CHARACTER_SELECT" }, m_Recorder.Actions);
        }

        [Fact]
        public void OnceTheFreeCrystalsAreGivenTheForcedCharacterIsOfferedWhenThePlayerCanAffordIt()
        {
            ReachTheFourthLoop();
            SaveManager.Instance.FTUXHasSeenNarrative = true;
            SaveManager.Instance.FTUXhasReceivedSecondCharCurrency = true;

            // Given already, but short of the price: neither the popup nor the upsell opens.
            FlowManager flow = StartFlow();
            StandIn.Step(120);
            Assert.Equal(new[] { "PLAY_MOVIE", "GO_TO_CHARACTER_SELECT" }, m_Recorder.Actions);

            // With Arcee's 250 crystals, the screen offers Arcee at once.
            PlayerFunds.GiveCurrency<HardCurrency>("Test", 250);
            flow.TriggerAction("GO_TO_CHARACTER_SELECT");
            Assert.True(StandIn.StepUntil(() => flow.CurrentView is UpSellCharacterView && !flow.IsBusy, 120));
            Assert.DoesNotContain("GO_TO_FREE_HARD_CURRENCY_POPUP", m_Recorder.Actions);
        }

        [Fact]
        public void TheScreenOpensOnTheSavedChoiceAndTheCardShowsIt()
        {
            FTUXManager.Instance.SkipFTUX();
            PlayerCarsDataManager.Instance.UnlockCar(CarUtilities.eCars.BUMBLEBEE, false);
            PlayerCarsDataManager.Instance.UnlockCar(CarUtilities.eCars.CAMARO, false);
            SaveManager.Instance.Save(StatDisplay.PREVIOUS_SELECTED_CHARACTER_KEY, "CAMARO");
            PlayerCarsDataManager.Instance.UpgradeStat(CarUtilities.eCars.CAMARO, CarUtilities.eStat.BLASTER, false);

            FlowManager flow = StartFlow();

            // The unlocked cars come first, the highest ranked (Camaro, upgraded once) leading.
            ScrollItemController scroller = flow.CurrentView.GetComponentInChildren<ScrollItemController>();
            Assert.Equal(new[] { "CAMARO", "BUMBLEBEE" }, scroller.ScrollData.ComponentList.Take(2).Select(item => item.ItemId));
            Assert.Equal("CAMARO", scroller.GetSelectedComponent().ItemId);
            Transform card = flow.CurrentView.GetComponentInChildren<CharacterUI>().transform;
            Assert.Equal("AUTOBOT_NAME_UNDERCOVERBUMBLEBEE", card.Find("m_CharacterName").GetComponent<TextMesh>().text);
            Assert.Equal("1", card.Find("m_CharacterLevel").GetComponent<TextMesh>().text);
        }

        [Fact]
        public void ACharacterBoughtWhileAPopupIsOverTheScreenIsRevealedWhenTheScreenGetsTheFocusBack()
        {
            FTUXManager.Instance.SkipFTUX();
            PlayerCarsDataManager.Instance.UnlockCar(CarUtilities.eCars.BUMBLEBEE, false);
            FlowManager flow = StartFlow();
            View view = flow.CurrentView;
            ScrollTo(view, CarUtilities.eCars.CAMARO);
            Transform stats = view.GetComponentInChildren<StatDisplay>().transform;
            StatBarHandler blaster = StatBar(view, CarUtilities.eStat.BLASTER);
            Assert.False(stats.Find("m_StatBarsAnchor").gameObject.activeSelf);

            // Camaro is bought for money while a message box is over the screen: the store's character button tells
            // the stat display, which waits for the screen, and the purchase unlocks Camaro.
            FlowManagerUtility.ShowMessageBox("Thank you");
            Settle(flow);
            stats.GetComponent<StatDisplay>().PurchasedCharacterWithMoney();
            PlayerCarsDataManager.Instance.UnlockCar(CarUtilities.eCars.CAMARO, false);
            StandIn.Step(60);
            Assert.False(stats.Find("m_StatBarsAnchor").gameObject.activeSelf);

            // The box closes: the unlock plays, then Camaro's bars offer their upgrades.
            flow.TriggerAction("CLOSE");
            Settle(flow);
            Assert.Same(view, flow.CurrentView);
            Assert.True(stats.Find("m_StatBarsAnchor").gameObject.activeSelf);
            StandIn.Step(60);
            Assert.True(blaster.transform.Find("m_PurchasableState").gameObject.activeSelf);
            Assert.Equal("100", Cost(blaster));
        }

        #endregion
    }
}
