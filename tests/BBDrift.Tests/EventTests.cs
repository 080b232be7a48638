using System;
using System.Collections.Generic;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Configs;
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
    /// <summary>The in-game mission toast and the world-wide event, then the event's rules.</summary>
    public class EventTests : GameTest
    {
        public override void Dispose()
        {
            ExecutionOrderParent.IsGameSceneRunning = false;
            base.Dispose();
        }

        #region Helpers

        /// <summary>
        /// The event of the config (src/Resources/Configs/EventDates.json: current until the end of 2034), started in an
        /// earlier session (an event starts only online) with the given tier and points.
        /// </summary>
        private static void StartedEvent(int tier, int score)
        {
            SaveManager.Instance.Save("EVENTS_InstanceID", 1);
            SaveManager.Instance.Save("EVENTS_PlayerCurrentTier", tier);
            SaveManager.Instance.Save("EVENTS_PlayerCurrentScore", score);
            FTUXManager.Instance.SkipFTUX();
        }

        /// <summary>The start's game scene, its run going, and the toasts' panel it holds.</summary>
        private static GameSceneLoader StartRun(out NotificationPanel panel)
        {
            GameSceneLoader loader = EnemyTests.StartGameScene(out FlowManager flow);
            panel = loader.Run.Scene.Root.GetComponentInChildren<NotificationPanel>();
            return loader;
        }

        private static string Text(Component text)
        {
            return text.GetComponentInChildren<TextMeshPro>(true).text;
        }

        #endregion

        #region The in-game mission toast

        [Fact]
        public void AMissionCompletedInARunShowsItsToastWithItsIcon()
        {
            SaveManager.Instance.Save("CURRENT_MISSION0_KEY", "MissionRoadTrip");
            GameSceneLoader loader = StartRun(out NotificationPanel panel);
            MissionDataManager missions = MissionDataManager.Instance;

            // The road trip asks for 3 runs.
            for (int run = 0; run < 3; run++)
            {
                GameEventDispatcher.DispatchEvent(new MissionEvent(new Dictionary<string, object> { { "MISSION_KEY", "MissionRoadTrip" }, { "ADDED_VALUE_KEY", 1 } }));
            }
            loader.Drive(0.95f, 0.05f);
            loader.Drive(0.95f, 0.05f);

            Assert.Equal(missions.Missions[0].Title, Text(panel.transform.Find("m_TitleText")));
            Assert.True(panel.transform.Find("m_MissionIconParent").gameObject.activeSelf);
            Assert.Equal(loader.Run.Scene.IconCapture.GetIconUV(InGameRenderTexture.eIconType.MISSION1),
                panel.transform.Find("m_MissionIconMeshFilter").GetComponent<MeshFilter>().mesh.uv);
            Assert.True(panel.transform.localPosition.x < 0f);

            // A later event of the completed mission shows nothing more.
            for (int frame = 0; frame < 60; frame++)
            {
                loader.Drive(0.95f, 0.05f);
            }
            Assert.Equal(0f, panel.transform.localPosition.x, 3);
            GameEventDispatcher.DispatchEvent(new MissionEvent(new Dictionary<string, object> { { "MISSION_KEY", "MissionRoadTrip" }, { "ADDED_VALUE_KEY", 1 } }));
            loader.Drive(0.95f, 0.05f);
            loader.Drive(0.95f, 0.05f);
            Assert.Equal(0f, panel.transform.localPosition.x, 3);
        }

        #endregion

        #region The world-wide event

        [Fact]
        public void HitsOnTheEventsTargetsInARunFillItsTierAndUnlockItsCrate()
        {
            StartedEvent(0, 8);
            GameSceneLoader loader = StartRun(out NotificationPanel panel);
            PlayerScene scene = loader.Run.Scene;

            // Two of the segments' seasonal targets (snowflakes in the winter event) reach the first tier's 10; a cone
            // counts for nothing.
            foreach (string path in new[] { GameContent.SEASONAL, GameContent.CONE, GameContent.SEASONAL })
            {
                GameEntityCollidable target = GameContent.Spawn<GameEntityCollidable>(scene, path, scene.Car.transform.position);
                loader.Run.Contact(scene.Context.CarCollider, target.Collider());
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
            loader.Drive(0.95f, 0.05f);
            loader.Drive(0.95f, 0.05f);
            Assert.Equal("Smash 10 snowflakes", Text(panel.transform.Find("m_TitleText")));
            Assert.True(panel.transform.Find("EventIcon").gameObject.activeSelf);
            UnityEngine.Object.Destroy(scene.Root);
            StandIn.Step();
            Assert.Equal(1, SaveManager.Instance.Load("EVENTS_PlayerCurrentTier", -1));
        }

        [Fact]
        public void ASeasonalTargetAndACoinMetInOneFrameOfTheStartsRunCountOnceEach()
        {
            StartedEvent(0, 0);
            GameSceneLoader loader = StartRun(out NotificationPanel panel);
            PlayerScene scene = loader.Run.Scene;
            int coins = scene.Currencies.GetAmount<SoftCurrency>();

            // Both laid on the car: the start's physics steps find them in the same frame.
            GameContent.Spawn<GameEntityCollidable>(scene, GameContent.SEASONAL, scene.Car.transform.position);
            GameContent.Spawn<SoftCurrencyPickup>(scene, GameContent.COIN, scene.Car.transform.position);
            for (int frame = 0; frame < 10; frame++)
            {
                loader.Drive(0.5f, 0.05f);
            }

            Assert.Equal(1, EventManager.Instance.CurrentScore);
            Assert.Equal(coins + PickupsDataManager.Instance.GivenSoftCurrencyAmount(), scene.Currencies.GetAmount<SoftCurrency>());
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
            EventButton button = flow.CurrentView.GetComponentInChildren<EventButton>();
            button.ShowEventNotifications();
            Assert.Equal("1", button.GetComponentInChildren<TextMesh>().text);
            button.GetComponentInChildren<UIButton>().OnButtonFire();
            MenuFlow.Settle(flow);

            EventsView screen = Assert.IsType<EventsView>(flow.CurrentView);
            Assert.Equal(1, timeCheats);
            Assert.Equal("WINTER EVENT", Text(screen.transform.Find("m_EventNameText")));
            TimeSpan left = new DateTime(2034, 12, 31, 23, 59, 59) - DateTime.Now;
            Assert.Equal(left.Days + "d " + left.Hours + "h", Text(screen.transform.Find("m_TimeLeftText")));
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
