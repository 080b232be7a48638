using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Budge.Advertisements;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.PlayerInsights;
using TelraTia.BBDrift.TextUtilities;
using TelraTia.StoreFront;
using TelraTia.UnityIAP;
using TelraTia.UnityIAP.UI.Views;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Purchasing;
using UnityEngine.Timeline;
using BBDrift.Scenes;
using Xunit;
using static BBDrift.Scenes.Prefabs;

namespace BBDrift.Tests
{
    /// <summary>
    /// Store packs, upsells and ads, then the rules they rest on.
    /// </summary>
    public class StoreTests : GameTest
    {
        #region Scene

        private static FlowManager StartFlow()
        {
            FlowManager flow = BootScene.Build();
            Assert.True(StandIn.StepUntil(() => flow.CurrentView is CharacterSelectView && !flow.IsBusy, 20));
            return flow;
        }

        private static void Go(FlowManager flow, string action)
        {
            flow.TriggerAction(action);
            Settle(flow);
        }

        private static void Settle(FlowManager flow)
        {
            Assert.True(StandIn.StepUntil(() => !flow.IsBusy, 60));
            StandIn.Step(2);
        }

        private static CustomStoreView OpenStore(FlowManager flow)
        {
            Go(flow, "GO_TO_STORE");
            Assert.Contains(flow.CurrentViewNode.Key, new[] { "STORE", "PENDING_PURCHASES" });
            return UnityEngine.Object.FindObjectOfType<CustomStoreView>();
        }

        /// <summary>
        /// The game starts again on the same device: the world is gone, the save and the billing's account stay.
        /// </summary>
        private void Restart()
        {
            StandIn.Reset(m_DataPath);
            RestartSingletons();
        }

        private static void Press(Component view, string name)
        {
            view.GetComponentsInChildren<Transform>(true).First(t => t.name == name).GetComponentInChildren<UIButton>().OnButtonFire();
        }

        #endregion

        #region Store packs

        [Fact]
        public void TheStoreListsItsPacksInTheConfiguredOrderAndPaysAMoneyPackOnlyOncePaid()
        {
            FlowManager flow = StartFlow();
            CustomStoreView store = OpenStore(flow);

            var list = new List<string>();
            store.GetComponentInChildren<StoreScrollData>().ComponentList.ForEach(item => list.Add(item.name));
            // The character pack; crystals by price, highest first; coins, then fuel, by price, lowest first, the packs for
            // money before the coins for crystals (config StoreOrdering).
            Assert.Equal(new[] { "SECTION_STARTER_PACK", "CHARACTER_PACK_ARCEE", "SECTION_HARD_CURRENCY", "CRYSTAL_PACK_3", "CRYSTAL_PACK_2", "CRYSTAL_PACK_1", "SECTION_SOFT_CURRENCY", "DOUBLE_COIN", "COIN_PACKS", "SECTION_FUEL", "FUEL_PACK_1", "FASTER_FUEL", "FUEL_PACK_2" }, list);
            Assert.Equal("$4.99", store.transform.Find("Packs/CRYSTAL_PACK_2/m_PriceTagText/m_Text").GetComponent<TextMeshPro>().text);

            int crystals = PlayerFunds.GetAmount<HardCurrency>();
            int coins = PlayerFunds.GetAmount<SoftCurrency>();
            Press(store, "CRYSTAL_PACK_2");
            StandIn.Step(5);
            Assert.Equal(crystals, PlayerFunds.GetAmount<HardCurrency>());   // the billing answers unpaid

            StandInStore.CompletePurchase("CRYSTAL_PACK_2");
            Assert.Equal(crystals + 300, PlayerFunds.GetAmount<HardCurrency>());

            // Crystals buy coins in the store.
            Press(store, "COIN_PACK_1");
            Assert.Equal(crystals + 280, PlayerFunds.GetAmount<HardCurrency>());
            Assert.Equal(coins + 1000, PlayerFunds.GetAmount<SoftCurrency>());
        }

        [Fact]
        public void CoinsForCrystalsAreRefusedWhenShortAndTheStoreScrollsToTheCrystals()
        {
            FlowManager flow = StartFlow();
            CustomStoreView store = OpenStore(flow);
            PlayerFunds.SpendCurrency<HardCurrency>("Test", PlayerFunds.GetAmount<HardCurrency>());
            PlayerFunds.GiveCurrency<HardCurrency>("Test", 19);
            var scroller = store.GetComponentInChildren<ScrollItemController>();
            scroller.SnapToItem(8);

            Press(store, "COIN_PACK_1");
            StandIn.Step(60);

            Assert.Equal(19, PlayerFunds.GetAmount<HardCurrency>());
            Assert.Equal(0, PlayerFunds.GetAmount<SoftCurrency>());
            Assert.Equal(0, scroller.CurrentDataItemIndex);   // SECTION_HARD_CURRENCY
        }

        [Fact]
        public void APurchasePaidOutsideTheStoreIsShownAndGivenOnceWhenTheStoreNextOpens()
        {
            Assert.Empty(Store.Instance.PendingPurchases);
            StandInStore.CompletePurchase("CRYSTAL_PACK_1");   // no purchase of the game waits for it

            // The billing delivers it again after a restart, still pending.
            Restart();
            Assert.Equal("CRYSTAL_PACK_1", Assert.Single(Store.Instance.PendingPurchases).ID);
            FlowManager flow = StartFlow();
            Assert.NotNull(TelraTia.BBDrift.FTUX.FTUXManager.Instance);   // the first launch gives its funds
            int crystals = PlayerFunds.GetAmount<HardCurrency>();
            OpenStore(flow);

            var pending = Assert.IsType<CustomPendingPurchasesView>(flow.CurrentView);
            Assert.Equal("HANDFUL OF CRYSTALS", pending.transform.Find("Purchases").GetComponent<TextMeshPro>().text);
            Assert.Equal(crystals + 100, PlayerFunds.GetAmount<HardCurrency>());   // the store's own button pays nothing
            Assert.Empty(Store.Instance.PendingPurchases);

            // Given, it is confirmed: the next session does not get it again.
            Restart();
            Assert.Empty(Store.Instance.PendingPurchases);
        }

        [Fact]
        public void TheStarterPackTakesTheCharacterPackSlotOnceNoPackIsLeftAndSellsOnce()
        {
            foreach (CarUtilities.eCars car in new[] { CarUtilities.eCars.ARCEE, CarUtilities.eCars.RATCHET, CarUtilities.eCars.NOVASTAR })
            {
                PurchaseUtilities.UnlockCharacter(car);
            }
            CustomStoreView store = OpenStore(StartFlow());
            int coins = PlayerFunds.GetAmount<SoftCurrency>();

            Transform slot = store.transform.Find("Packs/STARTER_PACK");
            Press(slot, "m_Button");
            StandInStore.CompletePurchase("STARTER_PACK");

            Assert.Equal(coins + 5000, PlayerFunds.GetAmount<SoftCurrency>());
            Assert.True(UpsellController.Instance.HasPurchasedStarterPack);
            Assert.True(slot.Find("m_Checkmark").gameObject.activeSelf);   // sold once
        }

        [Fact]
        public void TheDoubleCoinPackIsOwnedOncePaidAndStaysOwnedAfterARestart()
        {
            PickupsDataManager pickups = PickupsDataManager.Instance;
            pickups.SetCurrentCarData(CarUtilities.eCars.BUMBLEBEE);
            int coins = pickups.GivenSoftCurrencyAmount();

            Store.Instance.Purchase("DOUBLE_COIN");
            Assert.Equal(coins, pickups.GivenSoftCurrencyAmount());
            StandInStore.CompletePurchase("DOUBLE_COIN");
            Assert.Equal(2 * coins, pickups.GivenSoftCurrencyAmount());

            Restart();
            PickupsDataManager.Instance.SetCurrentCarData(CarUtilities.eCars.BUMBLEBEE);
            Assert.Equal(2 * coins, PickupsDataManager.Instance.GivenSoftCurrencyAmount());
        }

        #endregion

        #region Upsells

        [Fact]
        public void TheStarterPackIsOfferedWhenANonPayerClosesTheStoreButNotOnceTheyPaid()
        {
            FlowManager flow = StartFlow();
            OpenStore(flow);

            Go(flow, "GO_TO_CHARACTER_SELECT");
            Assert.IsType<StarterPackUpsellPopup>(flow.CurrentView);
            Go(flow, "CLOSE");

            CustomStoreView store = OpenStore(flow);
            Press(store, "FUEL_PACK_1");
            StandInStore.CompletePurchase("FUEL_PACK_1");
            Assert.Equal(0.99f, PlayerProfile.Instance.CurrentPlayerProfile.NetSpending, 3);
            Go(flow, "GO_TO_CHARACTER_SELECT");

            Assert.IsType<CharacterSelectView>(flow.CurrentView);
        }

        [Fact]
        public void TheForcedCharacterUpsellShowsTheOnboardingCharacterWithoutAWayToDecline()
        {
            FlowManager flow = StartFlow();

            UpsellController.Instance.ShowFTUXCharacterUpsell();
            Settle(flow);

            Transform shown = flow.CurrentView.transform;
            Assert.True(shown.Find("ARCEE").gameObject.activeSelf);
            Assert.False(shown.Find("CAMARO").gameObject.activeSelf);
            Assert.False(shown.Find("m_CloseButton").gameObject.activeSelf);

            // The back key says yes, and the popup closes back to the character select.
            StandIn.PressKey(KeyCode.Escape);
            Settle(flow);
            Assert.IsType<CharacterSelectView>(flow.CurrentView);
        }

        [Fact]
        public void CharacterPacksFollowTheirChainWhenOneExpiresOrIsBought()
        {
            CharacterPackManager packs = CharacterPackManager.Instance;
            Assert.Equal("CHARACTER_PACK_ARCEE", packs.GetCurrentCharacterPackData().Key);

            // Two days after it appeared, the Arcee pack has expired: its fail key follows.
            UpsellController.Instance.StoreCharacterPackAppearanceDate = DateTime.Now.AddDays(-3);
            Assert.Equal("CHARACTER_PACK_RATCHET", packs.GetCurrentCharacterPackData().Key);

            // Bought: Ratchet is unlocked and the pass key follows.
            CharacterPacksConfiguration.CharacterPackData ratchet = packs.GetCurrentCharacterPackData();
            PurchaseUtilities.UnlockCharacter(ratchet.Character);
            packs.FinishPack(ratchet, true);
            Assert.Equal("CHARACTER_PACK_NOVASTAR", packs.GetCurrentCharacterPackData().Key);

            // A pack of 0 days never expires.
            UpsellController.Instance.StoreCharacterPackAppearanceDate = DateTime.Now.AddDays(-30);
            Assert.Equal("CHARACTER_PACK_NOVASTAR", packs.GetCurrentCharacterPackData().Key);
        }

        [Theory]
        [InlineData(CarUtilities.eCars.CAMARO, typeof(SoftCurrency), 2000)]
        [InlineData(CarUtilities.eCars.ARCEE, typeof(HardCurrency), 250)]
        public void CharacterPricesComeFromTheConfig(CarUtilities.eCars car, Type currency, int price)
        {
            Type paidWith;
            Assert.Equal(price, CharacterPurchasingDataManager.Instance.GetPurchasingPriceForCharacter(car, out paidWith));
            Assert.Equal(currency, paidWith);
        }

        #endregion

        #region Ads

        [Fact]
        public void NoAdIsShownWithoutTheInternetAndARewardWithNoAdWatchedGivesNothing()
        {
            // An ad is cached, the player skips ads and many loops went by, but the device is offline.
            AdvertisementHelper.WatchNextAdInTest();
            PlayerProfile.Instance.CurrentPlayerProfile.OnAdPrompted("Test");
            GameStatistics.Instance.LoopsSinceAds = 10;
            Assert.False(AdvertisementUtilities.CanShowAds());
            Assert.False(AdvertisementUtilities.ShouldShowInterstitials());

            FlowManager flow = StartFlow();
            PlayerFunds.SpendCurrency<Fuel>("Test", PlayerFunds.GetAmount<Fuel>());
            ((CharacterSelectView)flow.CurrentView).OnPlayButtonClicked();
            Settle(flow);
            Transform outOfFuel = flow.CurrentView.transform;

            // Offline, the popup sells fuel for crystals and hides its ad button.
            Assert.False(outOfFuel.Find("m_AdButton").gameObject.activeSelf);
            Assert.True(outOfFuel.Find("m_BuyWithHardCurrencyButton").gameObject.activeSelf);

            // Had the button been shown, with the cached ad gone elsewhere, no fuel comes without an ad watched.
            AdvertisementHelper.ShowInterstitial("Elsewhere");
            outOfFuel.Find("m_AdButton").GetComponent<UIButton>().OnButtonFire();
            Settle(flow);

            Assert.Equal(0, PlayerFunds.GetAmount<Fuel>());
            Assert.IsType<MessageBoxView>(flow.CurrentView);
        }

        #endregion
    }
}
