// The screens of rewards, built in code as their prefabs hold them (the assets are not in this repository): the crate
// screen, the boss leaderboard and the events screen.
using System.Collections.Generic;
using TelraTia.BBDrift;
using TelraTia.BBDrift.BossLeaderboard;
using TelraTia.BBDrift.Crate;
using TelraTia.BBDrift.TextUtilities;
using TelraTia.BBDrift.Timeline;
using TelraTia.BBDrift.Utilities.Cameras;
using TelraTia.BBDrift.WorldWideEvents;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

namespace BBDrift.Scenes
{
    public static partial class Prefabs
    {
        /// <summary>The panels' looks, each played by a timeline named after it.</summary>
        private static readonly string[] BOSS_PANEL_SEQUENCES =
        {
            "InactiveState", "ActiveState", "DefeatedState", "ToDefeatedState", "ToDefeatedTransition", "ToNextActiveTransition",
        };

        private static void RegisterRewardScreens()
        {
            RegisterCrateScreen();
            RegisterLeaderboard();
            RegisterEventScreen();
        }

        private static T CrateState<T>(GameObject context, string id, string next, float crateTimeline = 0f, DirectorWrapMode mode = DirectorWrapMode.Hold) where T : CrateRewardState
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
        private static void RegisterCrateScreen()
        {
            CrateRewardView view = Prefab<CrateRewardView>("FREE_CRATE");
            CrateRewardContext context = Child<CrateRewardContext>(view.gameObject, "Crate");
            SetField(view, "m_CrateRewardContext", context);

            CrateRewardIntroState intro = CrateState<CrateRewardIntroState>(context.gameObject, eCrateRewardStateId.INTRO_STATE, eCrateRewardStateId.REVEAL_STATE);
            SetField(intro, "m_IntroTextSequence", PlayerScene.Timeline(0.5f));
            Fill(intro, typeof(TextOutline));
            CrateRewardRevealState reveal = CrateState<CrateRewardRevealState>(context.gameObject, eCrateRewardStateId.REVEAL_STATE, eCrateRewardStateId.IDLE_STATE, 0.5f);
            SetField(reveal, "m_CameraShake", Child<CameraShakeController>(view.gameObject, "Camera"));
            Fill(CrateState<CrateRewardIdleState>(context.gameObject, eCrateRewardStateId.IDLE_STATE, eCrateRewardStateId.OPENING_STATE, 1f, DirectorWrapMode.Loop));
            CrateRewardOpeningState opening = CrateState<CrateRewardOpeningState>(context.gameObject, eCrateRewardStateId.OPENING_STATE, eCrateRewardStateId.RUN_BONUS_STATE);
            SetField(opening, "m_HideSequence", PlayerScene.Timeline(0.5f));
            Fill(opening);
            CrateState<CrateRewardIconSequenceState>(context.gameObject, eCrateRewardStateId.RUN_BONUS_STATE, eCrateRewardStateId.ADD_CURRENCY_STATE, 0.5f);
            CrateState<CrateRewardIconSequenceState>(context.gameObject, eCrateRewardStateId.ADD_CURRENCY_STATE, eCrateRewardStateId.BOOST_UPGRADE_STATE, 0.5f);
            CrateState<CrateRewardIconSequenceState>(context.gameObject, eCrateRewardStateId.BOOST_UPGRADE_STATE, eCrateRewardStateId.END_STATE, 0.5f);
            CrateState<CrateRewardEndState>(context.gameObject, eCrateRewardStateId.END_STATE, null, 0.5f);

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

        /// <summary>A boss's panel of the ladder, its looks played by timelines named after them.</summary>
        private static BossLeaderboardScrollDataItem BossPanelPrefab(string name, AlriLixAtlasData portraits)
        {
            BossLeaderboardScrollDataItem item = Prefab<BossLeaderboardScrollDataItem>(name);
            item.gameObject.AddComponent<BoxCollider>();
            BossLeaderboardPanel panel = Child<BossLeaderboardPanel>(item.gameObject, "Panel");
            foreach (string sequence in BOSS_PANEL_SEQUENCES)
            {
                TimelineAsset timeline = PlayerScene.Timeline(1f);
                timeline.name = sequence;
                SetField(panel, "m_" + sequence, timeline);
            }
            AlriLix portrait = Child<AlriLix>(panel.gameObject, "m_Portrait");
            portrait.gameObject.AddComponent<MeshFilter>();
            portrait.MeshRenderer.sharedMaterial = new Material(Shader.Find("AlriLix/Default"));
            SetField(portrait, "m_AtlasData", portraits);
            SetField(panel, "m_Portrait", portrait);
            SetField(item, "m_BossPanel", panel);
            Fill(panel, typeof(TextOutline));
            // The panel's crate sprites are left out.
            foreach (string crate in new[] { "m_CrateSpriteA", "m_CrateSpriteB", "m_CrateSpriteC", "m_CrateLogoSprite", "m_CrateGlowSprite" })
            {
                SetField(panel, crate, null);
            }
            return item;
        }

        /// <summary>
        /// The boss leaderboard of BOSS_LEADERBOARD: the sequencer, the vertical ladder and the panels' prefabs, with the
        /// bosses' portraits.
        /// </summary>
        private static void RegisterLeaderboard()
        {
            AlriLixAtlasData portraits = Atlas("Portraits", "Chopper_Portrait", "Onslaught_Portrait", "Seeker_Portrait", "Megatron_Portrait");
            BossLeaderboardView view = Prefab<BossLeaderboardView>("BOSS_LEADERBOARD");
            BossLeaderboardSequencer sequencer = Child<BossLeaderboardSequencer>(view.gameObject, "Sequencer");
            var scroller = Child<BossLeaderboardScrollItemController>(sequencer.gameObject, "Ladder");
            scroller.FixedPadding = 300f;
            SetField(scroller, "m_Axis", ScrollItemController.eScrollAxis.VERTICAL);
            Fill(scroller);
            SetField(sequencer, "m_ScrollItemController", scroller);
            SetField(sequencer, "m_BossPanelPrefab", BossPanelPrefab("BossPanel", portraits));
            SetField(sequencer, "m_FinalBossPanelPrefa", BossPanelPrefab("FinalBossPanel", portraits));
            SetField(sequencer, "m_ScrollerIntro", PlayerScene.Timeline(0.5f));
            Fill(sequencer);
            SetField(view, "m_Sequencer", sequencer);
            StandIn.RegisterResource("Prefabs/Views/BOSS_LEADERBOARD", view.gameObject);
        }

        private static TierVisual Tier(GameObject parent, string name)
        {
            TierVisual tier = Child<TierVisual>(parent, name);
            SetField(tier, "m_ScrollDataItem", tier.gameObject.AddComponent<ScrollDataItem>());
            return Fill(tier);
        }

        /// <summary>
        /// The events screen of EVENTS: the event's texts and countdown, a visual of each kind for each of the three
        /// tiers under the scroller (drawn into a texture by the scroller's camera, framed between its two ends), the
        /// event's icon (its own camera draws it), the sequences of a finished event and the close button.
        /// </summary>
        private static void RegisterEventScreen()
        {
            EventsView view = Prefab<EventsView>("EVENTS");
            ScrollItemController scroller = Child<ScrollItemController>(view.gameObject, "Scroller");
            SetField(scroller, "m_ScrollData", Child<ScrollData>(scroller.gameObject, "ScrollData"));
            SetField(view, "m_Scroller", scroller);
            foreach (string kind in new[] { "m_CompletedTierVisuals", "m_InactiveTierVisuals", "m_CollectedTierVisuals" })
            {
                SetField(view, kind, new List<TierVisual> { Tier(view.gameObject, kind + 0), Tier(view.gameObject, kind + 1), Tier(view.gameObject, kind + 2) });
            }
            SetField(view, "m_CurrentTierVisual", Tier(view.gameObject, "m_CurrentTierVisual"));

            EventIcon icon = Child<EventIcon>(view.gameObject, "EventIcon");
            AlriLixAtlasData icons = Atlas("EventIcons", "EventIcon_Background", "EventIcon_Snowflake");
            foreach (string layer in new[] { "m_Background", "m_Foreground" })
            {
                AlriLix sprite = Child<AlriLix>(icon.gameObject, layer);
                sprite.gameObject.AddComponent<MeshFilter>();
                SetField(sprite, "m_AtlasData", icons);
                SetField(icon, layer, sprite);
            }
            SetField(view, "m_EventVisual", Fill(icon));
            // A finished event's sequences, each waited on to its end: the tiers' crates fly off, then are given.
            foreach (string sequence in new[] { "m_CompletePreviousEventTimeline", "m_FlyingCrateTimeline", "m_HidePreviousEventTimeline", "m_RevealNewEventTimeline" })
            {
                SetField(view, sequence, Director(view.gameObject, sequence, 0.5f, DirectorWrapMode.None));
            }
            // The screen draws the icon with its own camera, not from the run's icon capture.
            SetField(icon, "m_IconCapture", null);
            Fill(view);
            view.transform.Find("m_CameraMax").position = new Vector3(0f, 500f, 0f);
            view.transform.Find("m_CameraMin").position = new Vector3(0f, -500f, 0f);
            StandIn.RegisterResource("Prefabs/Views/EVENTS", view.gameObject);
        }
    }
}
