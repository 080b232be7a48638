// The prefabs of the screens, built in code as the assets hold them (the assets are not in this repository): each
// serialized part the screen's code reads gets a blank object of its own. The start and the tests build them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Character;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.GameModes.Bosses;
using TelraTia.BBDrift.GameOver;
using TelraTia.BBDrift.TextUtilities;
using TelraTia.BBDrift.Timeline;
using TelraTia.BudgeAnimations;
using TelraTia.Extensions;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;

namespace BBDrift.Scenes
{
    /// <summary>The parts of prefabs: children with a component, timelines, and blank parts for what is left unset.</summary>
    public static partial class Prefabs
    {
        public static void SetField(object target, string name, object value)
        {
            PlayerScene.SetField(target, name, value);
        }

        public static T Child<T>(GameObject parent, string name) where T : Component
        {
            return LayOut(PlayerScene.Add<T>(parent, name));
        }

        private static int s_ButtonSpots;

        /// <summary>
        /// A button as its prefab lays it out: a collider, which the touches reach, on a spot of the screen of its own,
        /// in front of the parts behind it.
        /// </summary>
        private static T LayOut<T>(T component) where T : Component
        {
            if (component is UIButton)
            {
                if (component.GetComponent<Collider>() == null)
                {
                    component.gameObject.AddComponent<BoxCollider>();
                }
                component.transform.localPosition = new Vector3(2f * ++s_ButtonSpots, 0f, -1f);
            }
            return component;
        }

        /// <summary>
        /// A prefab as an asset holds it: active, under an inactive holder, so that its copies wake; like an asset it
        /// outlives the scenes.
        /// </summary>
        public static T Prefab<T>(string name) where T : Component
        {
            var holder = new GameObject("Prefabs");
            holder.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(holder);
            return Child<T>(holder, name);
        }

        public static PlayableDirector Director(GameObject parent, string name, float length, DirectorWrapMode mode = DirectorWrapMode.Hold)
        {
            PlayableDirector director = Child<PlayableDirector>(parent, name);
            director.playOnAwake = false;
            director.extrapolationMode = mode;
            director.playableAsset = PlayerScene.Timeline(length);
            return director;
        }

        /// <summary>
        /// Gives each serialized part of the component that is still empty an object of its own (a child with the
        /// part, a text for a text, a short timeline for a director, a blank material, a sprite of a blank atlas); the parts of the given types are filled too.
        /// </summary>
        public static T Fill<T>(T component, params Type[] filledParts) where T : Component
        {
            return Fill(component, 0, filledParts);
        }

        /// <summary>
        /// The same, with <paramref name="partsInArrays"/> parts in each array of parts (a prefab that lists them).
        /// </summary>
        public static T Fill<T>(T component, int partsInArrays, params Type[] filledParts) where T : Component
        {
            for (Type type = component.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    Type part = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
                    bool isPart = part == typeof(GameObject) || part == typeof(Material) || typeof(Component).IsAssignableFrom(part) || typeof(IList).IsAssignableFrom(field.FieldType);
                    if (isPart && (field.IsPublic || field.IsDefined(typeof(SerializeField))) && field.GetValue(component) is null or Array { Length: 0 })
                    {
                        field.SetValue(component, Part(field.FieldType, component.gameObject, field.Name, partsInArrays, filledParts));
                    }
                }
            }
            return component;
        }

        private static object Part(Type type, GameObject parent, string name, int partsInArrays, Type[] filledParts)
        {
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                bool holdsParts = element == typeof(GameObject) || element == typeof(Material) || typeof(Component).IsAssignableFrom(element);
                Array parts = Array.CreateInstance(element, holdsParts ? partsInArrays : 0);
                for (int i = 0; i < parts.Length; i++)
                {
                    parts.SetValue(Part(element, parent, name + i, partsInArrays, filledParts), i);
                }
                return parts;
            }
            if (typeof(IList).IsAssignableFrom(type))
            {
                return Activator.CreateInstance(type);
            }
            if (type == typeof(Material))
            {
                return new Material(Shader.Find(name));
            }
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            if (type == typeof(GameObject))
            {
                return child;
            }
            if (type == typeof(Transform))
            {
                return child.transform;
            }
            if (type == typeof(TMP_Text))
            {
                type = typeof(TextMeshPro);
            }
            if (type == typeof(Renderer))
            {
                type = typeof(MeshRenderer);
            }
            if (typeof(BoundedText).IsAssignableFrom(type))
            {
                TextMeshPro text = child.AddComponent<TextMeshPro>();
                if (type == typeof(BoundedText))
                {
                    TextMeshProBoundedText bounded = child.AddComponent<TextMeshProBoundedText>();
                    SetField(bounded, "m_TextMeshPro", text);
                    return bounded;
                }
            }
            if (type == typeof(AlriLix) || typeof(MultiColorRamp).IsAssignableFrom(type) || type == typeof(MultiColorRampInitilizer))
            {
                child.AddComponent<MeshFilter>();
                child.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find(name));
            }
            Component component = LayOut(child.AddComponent(type));
            if (component is AlriLix sprite)
            {
                SetField(sprite, "m_AtlasData", Atlas(name, "Sprite", "FlatLV1_Grayscale", "FlatLV2_Grayscale", "LevelHighlight_Easy", "LevelHighlight_Medium", "LevelHighlight_Hard"));
            }
            if (component is MultiColorRamp || component is MultiColorRampInitilizer)
            {
                SetField(component, "m_RampData", ScriptableObject.CreateInstance<MultiColorRampData>());
            }
            if (component is Renderer renderer)
            {
                renderer.sharedMaterial = new Material(Shader.Find(name));
            }
            if (component is PlayableDirector director)
            {
                director.playOnAwake = false;
                director.playableAsset = PlayerScene.Timeline(0.5f);
            }
            if (Array.IndexOf(filledParts, type) >= 0)
            {
                Fill(component, partsInArrays, filledParts);
            }
            return component;
        }

        /// <summary>
        /// A sprite atlas holding the named sprites, each a blank quad, with the atlas's blank material; like an asset
        /// it outlives the scenes.
        /// </summary>
        public static AlriLixAtlasData Atlas(string name, params string[] sprites)
        {
            var holder = new GameObject("Atlases");
            holder.SetActive(false);
            UnityEngine.Object.DontDestroyOnLoad(holder);
            AlriLixAtlasData atlas = Child<AlriLixAtlasData>(holder, name);
            // The material, in the resources and in the resources bundle, as the atlas comes from either.
            string material = "Atlases/" + name + "_Material";
            StandIn.RegisterResource(material, new Material(Shader.Find("AlriLix/Default")));
            StandIn.RegisterBundleAsset(PlayerScene.BUNDLE, name + "_Material", Resources.Load<Material>(material));
            var resolution = new AtlasDataResolution(1f);
            foreach (string sprite in sprites)
            {
                atlas.Sprites.Add(sprite);
                resolution.SpriteDataList.Add(sprite, new SpriteData { name = sprite, vertices = new Vector3[4], uvs = new Vector2[4], indices = new[] { 0, 1, 2 }, material = material });
            }
            atlas.Resolutions.Add(resolution);
            return atlas;
        }

        /// <summary>
        /// The continue popup's prefab, with its backup panels, and the portraits of the characters in the resources
        /// bundle.
        /// </summary>
        private static void RegisterContinuePopup()
        {
            RegisterPortraits();

            GameOverContinuePopupView popup = Prefab<GameOverContinuePopupView>("GameOverContinue");
            var panels = new BackupCharacterPanel[3];
            for (int i = 0; i < panels.Length; i++)
            {
                panels[i] = Child<BackupCharacterPanel>(popup.gameObject, "Backup" + i);
                SetField(panels[i], "m_SelectButton", Fill(Child<TelraTia.BBDrift.FTUXUIButton>(panels[i].gameObject, "Select")));
                Fill(panels[i]);
                panels[i].transform.Find("m_CharacterPortrait").gameObject.AddComponent<TelraTia.BBDrift.Common.WorldSpaceMask>();
            }
            SetField(popup, "m_CharacterPanels", panels);
            Fill(popup, typeof(TelraTia.BBDrift.ContinueFTUXHandler), typeof(TelraTia.BBDrift.CircleTransitionManager), typeof(ScaleToAspectRatio));
            StandIn.RegisterResource("Prefabs/Views/GAME_OVER_CONTINUE", popup.gameObject);
        }

        /// <summary>
        /// Megatron's dialogue panel in the resources bundle (the first loop's boss banner): its texts, fading overlay,
        /// skip button and a one-second sequence.
        /// </summary>
        public static void RegisterMegatronPanel()
        {
            MegatronDialoguePanel panel = Prefab<MegatronDialoguePanel>("MegatronDialoguePanel");
            SetField(panel, "m_Sequence", PlayerScene.Timeline(1f));
            Fill(panel, typeof(TextOutline), typeof(TimelineFadeClamped));
            StandIn.RegisterBundleAsset("bumblebee_resources.unity3d", "MegatronDialoguePanel", panel.gameObject);
        }

        /// <summary>The portraits of the characters in the resources bundle.</summary>
        private static void RegisterPortraits()
        {
            foreach (CarUtilities.eCars car in Enum.GetValues(typeof(CarUtilities.eCars)))
            {
                string asset = car.ToString().EnumToAssetName();
                StandIn.RegisterBundleAsset("bumblebee_resources.unity3d", "CharacterSelect_" + asset + "Data", Atlas(asset, "CharacterSelect_0", "CharacterSelect_1").gameObject);
            }
        }

        /// <summary>
        /// Every screen's prefab, registered where the flow loads it (Prefabs/Views/&lt;key&gt;), with what the screens
        /// take from the resources bundle (the nav bar, the portraits, Megatron's panel).
        /// </summary>
        public static void RegisterScreens()
        {
            RegisterCharacterSelect();
            RegisterContinuePopup();
            RegisterMegatronPanel();
            RegisterStoreScreens();
            RegisterRewardScreens();
            RegisterMenuScreens();
        }

        /// <summary>
        /// The persistent nav bar in the resources bundle: its buttons (each a flow action), currency counters, the menus' sounds (one a
        /// kind) and the onboarding's highlighter, which registers itself when the nav bar is made.
        /// </summary>
        private static void RegisterNavBar()
        {
            NavBarUI navBar = Prefab<NavBarUI>("PersistentNavBar");
            var buttons = new List<UIButton>();
            foreach ((string field, string action) in new[] { ("m_CharacterSelect", "GO_TO_CHARACTER_SELECT"), ("m_LeaderBoard", "GO_TO_BOSS_LEADERBOARD"),
                ("m_Store", "GO_TO_STORE"), ("m_Missions", "GO_TO_MISSIONS"), ("m_Boosts", "GO_TO_BOOSTS") })
            {
                ActionUIButton button = Child<ActionUIButton>(navBar.gameObject, field);
                button.m_ActionKey = action;
                SetField(navBar, field, button);
                buttons.Add(button);
            }
            SetField(navBar, "m_Buttons", buttons.ToArray());
            UIAudioController audio = Child<UIAudioController>(navBar.gameObject, "Audio");
            foreach (UIAudioController.eAudioClipType clip in Enum.GetValues(typeof(UIAudioController.eAudioClipType)))
            {
                audio.m_Clips.Add(new UIAudioController.ClipPathData { Type = clip, Path = "Audio/UI/" + clip });
            }
            SetField(navBar, "m_UIAudioController", audio);
            Fill(Child<Highlighter>(navBar.gameObject, "Highlighter"), typeof(CircleTransitionManager));
            Fill(navBar, typeof(FuelCounter), typeof(SoftCurrencyCounter), typeof(HardCurrencyCounter), typeof(FuelTimerUI));
            // The fuel timer's clock turns at the normal pace, or faster with a faster refuel.
            BudgeAnimator clock = navBar.GetComponentInChildren<FuelTimerUI>(true).transform.Find("m_TimerClock").GetComponent<BudgeAnimator>();
            SetField(clock, "m_DefaultAnimations", new[] { PlayerScene.Clip("Normal", 1f), PlayerScene.Clip("Boosted", 1f) });
            StandIn.RegisterBundleAsset("bumblebee_resources.unity3d", "PersistentNavBar", navBar.gameObject);
        }

        /// <summary>
        /// The character select's prefab, with the nav bar and portraits it shows: the scroller with a panel per
        /// character and its touch area, the stat display (its blaster and armour bars of five notches, the locked and
        /// evolve popups), the player's character card and the onboarding's handler (which highlights the bars and the
        /// buy button); and the onboarding's free crystals popup over it, with its collect button.
        /// </summary>
        private static void RegisterCharacterSelect()
        {
            RegisterPortraits();
            RegisterNavBar();
            CharacterSelectView view = Prefab<CharacterSelectView>("CharacterSelect");

            ScrollItemController scroller = Child<ScrollItemController>(view.gameObject, "Scroller");
            CharacterSelectScroller characters = Child<CharacterSelectScroller>(scroller.gameObject, "Characters");
            foreach (CarUtilities.eCars car in Enum.GetValues(typeof(CarUtilities.eCars)))
            {
                ScrollDataItem item = Child<ScrollDataItem>(characters.gameObject, car.ToString());
                item.ItemId = car.ToString();
                item.m_ItemCollider = item.gameObject.AddComponent<BoxCollider>();
                CharacterPanel panel = Child<CharacterPanel>(item.gameObject, "Panel");
                SetField(panel, "m_Character", car);
                item.m_ToBeDisplayed = Fill(panel, typeof(ChargedEffect)).gameObject;
            }
            SetField(scroller, "m_ScrollData", characters);
            HintGuide hints = Child<HintGuide>(view.gameObject, "Hints");
            SetField(hints, "m_CharacterScrollData", characters);
            var actionHint = new GameObject("ActionHint");
            actionHint.transform.SetParent(hints.transform);
            SetField(hints, "m_ButtonHints", new[] { actionHint });

            StatDisplay stats = Child<StatDisplay>(view.gameObject, "StatDisplay");
            SetField(stats, "m_CharacterSelectView", view);
            SetField(stats, "m_ScrollItemController", scroller);
            SetField(stats, "m_HintGuide", hints);
            StatBarHandler blaster = StatBar(stats.gameObject, CarUtilities.eStat.BLASTER);
            StatBarHandler armour = StatBar(stats.gameObject, CarUtilities.eStat.HEALTH);
            SetField(stats, "m_BlasterStatBar", blaster);
            SetField(stats, "m_ArmourStatBar", armour);
            LockedPopup locked = Fill(Child<LockedPopup>(stats.gameObject, "LockedPopup"), typeof(CharacterPreview), typeof(EvolvePopupAnimator));
            SetField(stats, "m_LockedPopup", locked);
            StatCarSelector selector = Child<StatCarSelector>(stats.gameObject, "CarSelector");
            SetField(selector, "m_LockedPopup", locked);
            SetField(stats, "m_StatCarSelector", Fill(selector));
            EvolvePopup evolve = Child<EvolvePopup>(stats.gameObject, "EvolvePopup");
            // The scroller's touch area, across the screen's width, behind the buttons: a drag there scrolls the characters.
            ScrollTouchController touchArea = Child<ScrollTouchController>(scroller.gameObject, "TouchArea");
            SetField(touchArea, "m_ScrollItemController", scroller);
            BoxCollider touchCollider = touchArea.gameObject.AddComponent<BoxCollider>();
            touchCollider.size = new Vector3(Screen.width, 600f, 1f);
            SetField(evolve, "m_ScrollTouchCollider", touchCollider);
            SetField(stats, "m_EvolvePopup", Fill(evolve, typeof(EvolvePopupAnimator)));
            SetField(stats, "m_StatRevealSequence", PlayerScene.Timeline(0.5f));
            SetField(stats, "m_UnlockSequence", PlayerScene.Timeline(0.5f));
            Fill(stats);

            CharacterUI card = Child<CharacterUI>(view.gameObject, "CharacterCard");
            card.gameObject.AddComponent<BoxCollider>();
            SetField(card, "m_CurrentPlayerSprites", new[] { Child<AlriLix>(card.gameObject, "Car"), Child<AlriLix>(card.gameObject, "Robot") });
            Fill(card);

            CharacterSelectFTUXHandler ftux = Child<CharacterSelectFTUXHandler>(view.gameObject, "FTUX");
            SetField(ftux, "m_HintGuide", hints);
            SetField(ftux, "m_Scroller", scroller);
            SetField(ftux, "m_BlasterHighlightAnchor", blaster.transform);
            SetField(ftux, "m_ArmourHighlightAnchor", armour.transform);
            SetField(ftux, "m_BuyButtonVisuals", stats.transform.Find("m_BuyButton").gameObject);
            SetField(view, "m_FTUXHandler", Fill(ftux, typeof(EventButton), typeof(NotificationHint)));
            SetField(view, "m_StatDisplay", stats);
            SetField(view, "m_CharacterUI", card);
            SetField(view, "m_ScrollItemController", scroller);
            StandIn.RegisterResource("Prefabs/Views/CHARACTER_SELECT", view.gameObject);
            StandIn.RegisterResource("Prefabs/Views/FREE_HARD_CURRENCY_POPUP", Fill(Prefab<FreeHardCurrencyPopupView>("FreeHardCurrency")).gameObject);
        }

        /// <summary>A stat's bar: its notch row of the stat and its upgrade button.</summary>
        private static StatBarHandler StatBar(GameObject parent, CarUtilities.eStat stat)
        {
            StatBarHandler bar = Child<StatBarHandler>(parent, stat + "Bar");
            StatRow row = Child<StatRow>(bar.gameObject, "Row");
            SetField(row, "m_StatType", stat);
            var notches = new GameObject[5];
            for (int i = 0; i < notches.Length; i++)
            {
                notches[i] = new GameObject("Notch" + i);
                notches[i].transform.SetParent(row.transform);
            }
            SetField(row, "m_LitNotches", notches);
            SetField(bar, "m_StatRow", Fill(row));
            return Fill(bar);
        }
    }
}
