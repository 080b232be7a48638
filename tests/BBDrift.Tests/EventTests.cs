using System;
using System.Collections.Generic;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Crate;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.ExecutionOrder;
using TelraTia.BBDrift.FTUX;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.GameEvents;
using TelraTia.BBDrift.WorldWideEvents;
using TMPro;
using UnityEngine;
using BBDrift.Scenes;
using Xunit;

namespace BBDrift.Tests
{
    /// <summary>Jobs 28 (the in-game mission toast) and 30 (the world-wide event), then the event's rules.</summary>
    public class EventTests : GameTest
    {
        public override void Dispose()
        {
            ExecutionOrderParent.IsGameSceneRunning = false;
            base.Dispose();
        }

        #region Helpers

        /// <summary>
        /// The winter event of the config, started in an earlier session (an event starts only while online) with
        /// the given tier and points: it began yesterday and ends in 2 days 5 hours 30 minutes.
        /// </summary>
        private static void StartedEvent(int tier, int score)
        {
            DateTime now = DateTime.Now;
            StandIn.RegisterResource("Configs/EventDates", new TextAsset(string.Format(
                "{{ \"Events\": [ {{ \"DataID\": 1, \"InstanceID\": 1, \"StartDate\": \"{0:s}\", \"EndDate\": \"{1:s}\" }} ] }}",
                now.AddDays(-1), now.Add(new TimeSpan(2, 5, 30, 0)))));
            SaveManager.Instance.Save("EVENTS_InstanceID", 1);
            SaveManager.Instance.Save("EVENTS_PlayerCurrentTier", tier);
            SaveManager.Instance.Save("EVENTS_PlayerCurrentScore", score);
            FTUXManager.Instance.SkipFTUX();
        }

        /// <summary>
        /// The game scene's toast panel: its title, the mission icon and the event icon drawn from the scene's icon
        /// capture (the event's icon, the missions' icons and the boss's portrait).
        /// </summary>
        private static NotificationPanel Panel(GameObject scene)
        {
            InGameRenderTexture capture = PlayerScene.Add<InGameRenderTexture>(scene, "IconCapture");
            Camera camera = PlayerScene.Add<Camera>(capture.gameObject, "CaptureCamera");
            camera.targetTexture = new RenderTexture(256, 256, 0);
            AlriLixAtlasData icons = EnemyBuilders.Atlas(new GameObject("Atlases"), "Atlas", "EventIcon_Background", "EventIcon_Snowflake", "MissionIcon_Background", "MissionIcon_RoadTrip", "Chopper_Portrait");
            AlriLix portrait = PlayerScene.Add<AlriLix>(capture.gameObject, "Portrait");
            portrait.gameObject.AddComponent<MeshFilter>();
            portrait.MeshRenderer.sharedMaterial = new Material(Shader.Find("AlriLix/Default"));
            PlayerScene.SetField(portrait, "m_AtlasData", icons);
            PlayerScene.SetField(capture, "m_CaptureCamera", camera);
            PlayerScene.SetField(capture, "m_EventAtlas", icons);
            PlayerScene.SetField(capture, "m_MissionAtlas", icons);
            PlayerScene.SetField(capture, "m_BossPortrait", portrait);

            NotificationPanel panel = PlayerScene.Add<NotificationPanel>(scene, "NotificationPanel");
            EventIcon eventIcon = PlayerScene.Add<EventIcon>(panel.gameObject, "EventIcon");
            MeshRenderer quad = PlayerScene.Add<MeshRenderer>(eventIcon.gameObject, "Quad");
            quad.sharedMaterial = new Material(Shader.Find("EventIcon"));
            PlayerScene.SetField(eventIcon, "m_Quad", quad);
            PlayerScene.SetField(eventIcon, "m_IconCapture", capture);
            PlayerScene.SetField(panel, "m_EventIcon", eventIcon);
            PlayerScene.SetField(panel, "m_IconRender", capture);
            PlayerScene.SetField(panel, "m_PanelWidth", 300f);
            return Prefabs.Fill(panel);
        }

        /// <summary>
        /// A run started by the game scene's boot (GameScene), with the toast panel the scene holds: the loading of
        /// the run's assets, the pause that shows the intro, then the loop.
        /// </summary>
        private static PlayerScene StartRun(out NotificationPanel panel)
        {
            NotificationPanel scenePanel = null;
            PlayerScene scene = RunScene.Boot(s =>
            {
                scenePanel = Panel(s.Root);
                PlayerScene.SetField(s.Root.GetComponentInChildren<GameScene>(true), "m_NotificationPanel", scenePanel);
            }).Scene;
            scene.Root.SetActive(true);
            Assert.True(StandIn.StepUntil(() => ExecutionOrderParent.IsGameSceneRunning, 10, 0.02f));
            panel = scenePanel;
            return scene;
        }

        /// <summary>An event target on the road, as the event's spawner puts it there.</summary>
        private static GameEntityCollidable Target(PlayerScene scene, string name)
        {
            var target = new GameObject(name);
            target.SetActive(false);
            target.transform.SetParent(scene.Shifter.ShiftedTransform);
            target.transform.position = scene.Car.transform.position;
            var collider = target.AddComponent<BoxCollider2D>();
            collider.isTrigger = true;
            GameEntityCollidable entity = target.AddComponent<GameEntityCollidable>();
            PlayerScene.SetField(entity, "m_ID", "Prefabs/GameEntities/Events/" + name);
            PlayerScene.SetField(entity, "m_Collider", collider);
            PlayerScene.SetField(entity, "m_SubEntities", new GameEntityCollidable[0]);
            target.SetActive(true);
            entity.Initialize(null);
            return entity;
        }

        private static string Text(Component text)
        {
            return text.GetComponentInChildren<TextMeshPro>(true).text;
        }

        #endregion

        #region Job 28: the in-game mission toast

        [Fact]
        public void AMissionCompletedInARunShowsItsToastWithItsIcon()
        {
            SaveManager.Instance.Save("CURRENT_MISSION0_KEY", "MissionRoadTrip");
            var scene = new GameObject("GameScene");
            scene.SetActive(false);
            NotificationPanel panel = Panel(scene);
            scene.SetActive(true);
            MissionDataManager missions = MissionDataManager.Instance;
            StandIn.Step();

            // The road trip asks for 3 runs.
            for (int run = 0; run < 3; run++)
            {
                GameEventDispatcher.DispatchEvent(new MissionEvent(new Dictionary<string, object> { { "MISSION_KEY", "MissionRoadTrip" }, { "ADDED_VALUE_KEY", 1 } }));
            }
            StandIn.Step(10);

            Assert.Equal(missions.Missions[0].Title, Text(panel.transform.Find("m_TitleText")));
            Assert.True(panel.transform.Find("m_MissionIconParent").gameObject.activeSelf);
            Assert.Equal(scene.GetComponentInChildren<InGameRenderTexture>().GetIconUV(InGameRenderTexture.eIconType.MISSION1),
                panel.transform.Find("m_MissionIconMeshFilter").GetComponent<MeshFilter>().mesh.uv);
            Assert.True(panel.transform.localPosition.x < 0f);

            // A later event of the completed mission shows nothing more.
            StandIn.Step(120);
            Assert.Equal(0f, panel.transform.localPosition.x, 3);
            GameEventDispatcher.DispatchEvent(new MissionEvent(new Dictionary<string, object> { { "MISSION_KEY", "MissionRoadTrip" }, { "ADDED_VALUE_KEY", 1 } }));
            StandIn.Step(10);
            Assert.Equal(0f, panel.transform.localPosition.x, 3);
        }

        #endregion

        #region Job 30: the world-wide event

        [Fact]
        public void HitsOnTheEventsTargetsInARunFillItsTierAndUnlockItsCrate()
        {
            StartedEvent(0, 8);
            PlayerScene scene = StartRun(out NotificationPanel panel);

            // Two snowflakes reach the first tier's 10; a traffic cone counts for nothing.
            foreach (string name in new[] { "Snowflake", "TrafficCone", "Snowflake" })
            {
                Collider2D target = Target(scene, name).Collider();
                RunScene.Report(scene.Context.CarCollider, "OnTriggerEnter2D", target);
                RunScene.Report(target, "OnTriggerEnter2D", scene.Context.CarCollider);
                scene.Mediator.OnLatePhysicsUpdate();
                scene.Mediator.OnPhysicsUpdate();
            }

            EventManager events = EventManager.Instance;
            Assert.Equal(1, events.CurrentTier);
            Assert.Equal(0, events.CurrentScore);
            Assert.Equal(1, events.NumPendingRewards);
            var rewards = new List<CrateConfig.sRewardInfo>();
            var visuals = new List<CrateConfig.VisualType>();
            var tiers = new List<int>();
            events.GetPendingRewards(ref rewards, ref visuals, ref tiers);
            Assert.Equal(new CrateConfig.sRewardInfo(5, 500, 1, CarUtilities.ePickup.NONE, CrateConfig.eCrateType.EVENT, 0, 0), Assert.Single(rewards));
            Assert.Equal(new[] { 0 }, tiers);

            // The toast tells of the tier; leaving the run keeps the event's progress.
            StandIn.Step(5);
            Assert.Equal("Smash 10 snowflakes", Text(panel.transform.Find("m_TitleText")));
            Assert.True(panel.transform.Find("EventIcon").gameObject.activeSelf);
            UnityEngine.Object.Destroy(scene.Root);
            StandIn.Step();
            Assert.Equal(1, SaveManager.Instance.Load("EVENTS_PlayerCurrentTier", -1));
        }

        [Fact]
        public void TheEventScreenShowsTheTiersAndTheTimeLeftAndCatchesADeviceClockMovedBack()
        {
            StartedEvent(1, 4);
            // The device clock is an hour behind where the last session left it, 10 seconds of uptime ago.
            SaveManager.Instance.Save("LastKnownDeviceTime", DateTime.Now.AddHours(1).ToString());
            SaveManager.Instance.Save("LastKnownDeviceUptime", (Utils.GetDeviceUptime() - 10).ToString());
            FlowManager flow = MenuFlow.StartFlow();
            int timeCheats = 0;
            Assert.True(EventManager.Instance.HasCurrentEvent);
            UnityEngine.Object.FindObjectOfType<DeviceTimeValidator>().OnDeviceTimeModified += () => timeCheats++;

            // The character select's event button counts the first tier's crate, and opens the screen.
            var menu = new GameObject("CharacterSelectMenu");
            menu.SetActive(false);
            EventButton button = Prefabs.Fill(PlayerScene.Add<EventButton>(menu, "EventButton"), typeof(NotificationHint));
            menu.SetActive(true);
            button.ShowEventNotifications();
            Assert.Equal("1", button.GetComponentInChildren<TextMesh>().text);
            button.GetComponentInChildren<UIButton>().OnButtonFire();
            MenuFlow.Settle(flow);

            EventsView screen = Assert.IsType<EventsView>(flow.CurrentView);
            Assert.Equal(1, timeCheats);
            Assert.Equal("WINTER EVENT", Text(screen.transform.Find("m_EventNameText")));
            Assert.Equal("2d 5h", Text(screen.transform.Find("m_TimeLeftText")));
            // The first tier done, the second at 4 of its 25 points, the third to come.
            var tiers = new List<string>();
            foreach (ScrollDataItem item in screen.GetComponentInChildren<ScrollData>().ComponentList)
            {
                TierVisual tier = item.GetComponent<TierVisual>();
                tiers.Add(item.name + " " + tier.RequirementProgressText.text + " " + Text(tier.RequirementDescriptionText));
            }
            Assert.Equal(new[]
            {
                "m_CompletedTierVisuals0 10/10 Smash 10 snowflakes", "m_CurrentTierVisual 4/25 Smash 25 snowflakes", "m_InactiveTierVisuals0 0/50 Smash 50 snowflakes",
            }, tiers);

            // The close button goes back to where the screen was opened from.
            screen.transform.Find("m_CloseButton").GetComponent<UIButton>().OnButtonFire();
            MenuFlow.Settle(flow);
            Assert.IsType<CharacterSelectView>(flow.CurrentView);
        }

        [Fact]
        public void AReloadOfTheEventConfigKeepsOneCopyOfTheVarietyObjects()
        {
            StandIn.RegisterResource("Configs/EventConfig", new TextAsset(
                "{ \"EventVariety\": { \"SpawnRate\": 0.5, \"ObjectList\": [\"Gift\", \"Egg\"] }, \"Events\": [] }"));
            EventConfig config = ScriptableObject.CreateInstance<EventConfig>();

            config.Load();
            config.Load();

            Assert.Equal(new[] { "Gift", "Egg" }, config.VarietyObjects);
            Assert.Equal(0.5f, config.VarietyPercent);
        }

        [Fact]
        public void TheEventsCratesOpenOneAfterTheOtherThenCountAsCollected()
        {
            StartedEvent(2, 0);
            FlowManager flow = MenuFlow.StartFlow();
            flow.TriggerAction("GO_TO_EVENTS", new Dictionary<string, object> { { "FROM", "CHARACTER_SELECT" } });
            MenuFlow.Settle(flow);
            int hardCurrency = PlayerFunds.GetAmount<HardCurrency>();
            int softCurrency = PlayerFunds.GetAmount<SoftCurrency>();

            // The event screen hands out the crates of the two tiers done.
            var rewards = new List<CrateConfig.sRewardInfo>();
            var visuals = new List<CrateConfig.VisualType>();
            var tiers = new List<int>();
            EventManager.Instance.GetPendingRewards(ref rewards, ref visuals, ref tiers);
            flow.TriggerAction("FREE_CRATE", new Dictionary<string, object>
            {
                { "RewardInfo", rewards }, { "CrateVisual", visuals }, { "CrateTier", tiers }, { "IS_EVENT_REWARD", true },
            }, null, UnityEngine.SceneManagement.LoadSceneMode.Additive);
            MenuFlow.Settle(flow);
            CrateRewardContext crate = MenuFlow.CrateSequence(flow);
            Assert.Equal("EVENT CRATE", Text(crate.transform.Find("m_RewardText")));
            Assert.Equal("WINTER EVENT", Text(crate.transform.Find("m_Subtitle")));

            int opened = 0;
            for (int frame = 0; frame < 600 && flow.CurrentViewNode.Key == "FREE_CRATE"; frame++)
            {
                if (crate != null && crate.CurrentState != null && crate.CurrentState.StateId == eCrateRewardStateId.IDLE_STATE)
                {
                    opened++;
                    MenuFlow.Tap(flow);
                }
                StandIn.Step();
            }

            Assert.Equal(2, opened);
            Assert.Equal(hardCurrency + 5 + 10, PlayerFunds.GetAmount<HardCurrency>());
            Assert.Equal(softCurrency + 500 + 1000, PlayerFunds.GetAmount<SoftCurrency>());
            Assert.Equal(0, EventManager.Instance.NumPendingRewards);
            Assert.Equal(2, SaveManager.Instance.Load("EVENTS_LastCollectedTier", 0));
            MenuFlow.Settle(flow);
            Assert.Equal("EVENTS", flow.CurrentViewNode.Key);
        }

        #endregion
    }
}
