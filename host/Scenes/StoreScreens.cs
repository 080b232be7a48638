// The store's screens and the popups that sell, built in code as their prefabs hold them (the assets are not in this
// repository): the store with a pack for each product of the store's configs, the pending purchases, and the upsell
// popups (character, starter pack, out of fuel).
using System;
using System.Collections.Generic;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.TextUtilities;
using TelraTia.StoreFront;
using TMPro;
using UnityEngine;

namespace BBDrift.Scenes
{
    public static partial class Prefabs
    {
        /// <summary>The store's screens and the popups that sell, registered where the flow loads them.</summary>
        private static void RegisterStoreScreens()
        {
            RegisterStore("STORE");
            RegisterStore("STORE_POPUP");
            var pending = Prefab<CustomPendingPurchasesView>("PendingPurchases");
            SetField(pending, "m_PurchasesText", Child<TextMeshPro>(pending.gameObject, "Purchases"));
            ActionButton(pending, "m_CloseButton", "CLOSE");
            StandIn.RegisterResource("Prefabs/Views/PENDING_PURCHASES", pending.gameObject);

            UpSellCharacterView character = Prefab<UpSellCharacterView>("UpsellCharacter");
            foreach (CarUtilities.eCars car in Enum.GetValues(typeof(CarUtilities.eCars)))
            {
                character.m_CharacterObjects.Add(new UpSellCharacterView.UpsellObject { CarObject = Child<Transform>(character.gameObject, car.ToString()).gameObject, CarType = car, LocalizeName = "UPSELL_CHARACTER" });
            }
            SetField(character, "m_CloseButtons", new UIButton[] { ActionButton(character, "m_CloseButton", "CLOSE") });
            ActionButton(character, "m_YesButton", "YES");
            StandIn.RegisterResource("Prefabs/Views/UPSELL_CHARACTER_POPUP", Fill(character).gameObject);

            // The starter pack's popup sells the store's pack of the moment: the starter pack, or the character pack.
            StarterPackUpsellPopup starterPack = Prefab<StarterPackUpsellPopup>("StarterPackUpsell");
            StoreStarterPackButton pack = Pack<StoreStarterPackButton>(starterPack.gameObject, "STARTER_PACK", typeof(TextOutline));
            SetField(starterPack, "m_StarterPack", pack.gameObject);
            SetField(starterPack, "m_BuyButtons", new[] { pack.transform.Find("m_Button").GetComponent<UIButton>() });
            ActionButton(starterPack, "m_CloseButton", "CLOSE");
            StandIn.RegisterResource("Prefabs/Views/STARTER_PACK_UPSELL_POPUP", Fill(starterPack).gameObject);

            OutOfFuelUpsellPopupView outOfFuel = Prefab<OutOfFuelUpsellPopupView>("OutOfFuel");
            ActionButton(outOfFuel, "m_CloseButton", "CLOSE");
            StandIn.RegisterResource("Prefabs/Views/OUT_OF_FUEL_UPSELL_POPUP", Fill(outOfFuel, typeof(ManualCurrencyUpdater), typeof(TextOutline)).gameObject);
        }

        /// <summary>A button of a screen that stands for one of its flow actions.</summary>
        private static ActionUIButton ActionButton(Component owner, string name, string action)
        {
            ActionUIButton button = Child<ActionUIButton>(owner.gameObject, name);
            button.m_ActionKey = action;
            return button;
        }

        /// <summary>
        /// A pack sold for money on its scroll item: the item, its pack button and the pack's controller share the
        /// product's name.
        /// </summary>
        private static T Pack<T>(GameObject parent, string productId, params Type[] filledParts) where T : BaseStorePackButton
        {
            var item = Child<ScrollDataItem>(parent, productId);
            item.ItemId = productId;
            T button = item.gameObject.AddComponent<T>();
            SetField(button, "m_PackController", item.gameObject.AddComponent<StorePackController>());
            var parts = new List<Type>(filledParts) { typeof(StorePriceTag) };
            return Fill(button, 2, parts.ToArray());
        }

        /// <summary>The named parts of a pack, laid out in another of its parts (shown or hidden with it).</summary>
        private static T Nest<T>(T pack, string layout, params string[] parts) where T : Component
        {
            foreach (string part in parts)
            {
                pack.transform.Find(part).SetParent(pack.transform.Find(layout));
            }
            return pack;
        }

        /// <summary>
        /// The store: its scroller and its sections, each with a header and the packs of the store's configs, listed
        /// out of the configured order as a designer may have left them: the character (or starter) pack; the crystal
        /// packs; the coin packs sold for crystals side by side, and the double coins; the fuel packs and the faster fuel.
        /// </summary>
        private static void RegisterStore(string key)
        {
            CustomStoreView view = Prefab<CustomStoreView>("Store");
            GameObject store = view.gameObject;
            var scrollData = Child<StoreScrollData>(store, "Packs");
            var scroller = Child<ScrollItemController>(store, "Scroller");
            SetField(scroller, "m_FixedPadding", 10f);
            GameObject packs = scrollData.gameObject;
            ScrollDataItem Header(string section) => Child<ScrollDataItem>(packs, section);
            T Item<T>(string productId, params Type[] filledParts) where T : BaseStorePackButton
            {
                T pack = Pack<T>(packs, productId, filledParts);
                foreach (string field in new[] { "m_ScrollData", "m_ScrollItemController" })
                {
                    if (typeof(T).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic) != null)
                    {
                        SetField(pack, field, field == "m_ScrollData" ? scrollData : scroller);
                    }
                }
                return pack;
            }

            StoreStarterPackButton characterPack = Item<StoreStarterPackButton>("CHARACTER_PACK", typeof(TextOutline));
            Nest(characterPack, "m_StarterPackVisualAnchor", "m_StarterPackTitle", "m_StarterPackTitleOutline");
            Nest(characterPack, "m_CharacterPackVisualAnchor", "m_CharacterName", "m_CharacterPortrait", "m_CharacterCar", "m_LevelFrontSprite", "m_LevelBackSprite");
            Nest(characterPack, "m_LimitedTimeOfferLayout", "m_Timer");
            var coinPacks = Child<StackingScrollDataItem>(packs, "COIN_PACKS");
            foreach (string coinPack in new[] { "COIN_PACK_2", "COIN_PACK_1", "COIN_PACK_3" })
            {
                var item = Child<ScrollDataItem>(coinPacks.gameObject, coinPack);
                item.transform.localPosition = new Vector3(coinPacks.m_SubItems.Count, 0f, 0f);
                SetField(Fill(item.gameObject.AddComponent<HardCurrencyStoreButton>()), "m_StoreView", view);
                coinPacks.m_SubItems.Add(item);
            }
            SetField(scrollData, "m_StarterPackItems", new List<ScrollDataItem> { Header(CustomStoreView.SECTION_STARTER_PACK), characterPack.GetComponent<ScrollDataItem>() });
            SetField(scrollData, "m_HardCurrencyItems", new List<ScrollDataItem> { Header(CustomStoreView.SECTION_HARD_CURRENCY), Item<StoreCurrencyPackButton>("CRYSTAL_PACK_1").GetComponent<ScrollDataItem>(), Item<StoreCurrencyPackButton>("CRYSTAL_PACK_3").GetComponent<ScrollDataItem>(), Item<StoreCurrencyPackButton>("CRYSTAL_PACK_2").GetComponent<ScrollDataItem>() });
            SetField(scrollData, "m_SoftCurrencyItems", new List<ScrollDataItem> { Header(CustomStoreView.SECTION_SOFT_CURRENCY), coinPacks, Item<StoreDoubleCoinsButton>("DOUBLE_COIN").GetComponent<ScrollDataItem>() });
            SetField(scrollData, "m_FuelCurrencyItems", new List<ScrollDataItem> { Item<StoreCurrencyPackButton>("FUEL_PACK_2").GetComponent<ScrollDataItem>(), Header(CustomStoreView.SECTION_FUEL), Item<StoreCurrencyPackButton>("FUEL_PACK_1").GetComponent<ScrollDataItem>(), Nest(Item<StoreFasterFuelPack>("FASTER_FUEL"), "m_ActiveLayout", "m_TimerText").GetComponent<ScrollDataItem>() });

            SetField(view, "m_ScrollItemController", scroller);
            SetField(view, "m_ScrollData", scrollData);
            SetField(view, "m_CharacterPackButton", characterPack);
            SetField(view, "m_CloseButton", ActionButton(view, "m_CloseButton", "CLOSE").gameObject);
            StandIn.RegisterResource("Prefabs/Views/" + key, store);
        }
    }
}
