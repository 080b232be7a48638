using System.Collections.Generic;
using System.Linq;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.FTUX;
using TelraTia.BBDrift.GameEvents;
using UnityEngine;
using Xunit;

namespace BBDrift.Tests
{
    /// <summary>
    /// The missions and the FTUX phases that unlock them, with the managers the persistent scene holds.
    /// </summary>
    public class MissionTests : GameTest
    {
        private static T AddManager<T>() where T : MonoBehaviour
        {
            GameObject managerObject = new GameObject(typeof(T).Name);
            managerObject.SetActive(false);
            T manager = managerObject.AddComponent<T>();
            managerObject.SetActive(true);
            return manager;
        }

        /// <summary>
        /// The characters, FTUX and missions managers of a launch, after one frame.
        /// </summary>
        private static MissionDataManager Launch()
        {
            AddManager<PlayerCarsDataManager>();
            AddManager<FTUXManager>();
            MissionDataManager missions = AddManager<MissionDataManager>();
            StandIn.Step();
            return missions;
        }

        /// <summary>
        /// A mission kept in a slot by an earlier session.
        /// </summary>
        private static void SaveCurrentMission(int slot, string key)
        {
            SaveManager.Instance.Save(string.Format("CURRENT_MISSION{0}_KEY", slot), key);
        }

        private static void Dispatch(params object[] keysAndValues)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            for (int i = 0; i < keysAndValues.Length; i += 2)
            {
                values.Add((string)keysAndValues[i], keysAndValues[i + 1]);
            }

            GameEventDispatcher.DispatchEvent(new MissionEvent(values));
        }

        [Fact]
        public void AnUpgradeCompletesItsMissionWhoseRewardIsCollectedOnceThenANewMissionIsOffered()
        {
            MissionDataManager missions = Launch();
            FTUXManager.Instance.CompletedPhase(eFTUXStateId.FIRST_LOOP_STATE);
            StandIn.Step();

            BaseMission blaster = missions.Missions[0];
            Assert.Equal("MissionUpgradeBlasterFTUX", blaster.ConfigData.Key);
            int hardCurrency = PlayerFunds.GetAmount<HardCurrency>();

            PlayerCarsDataManager.Instance.UpgradeStat(CarUtilities.eCars.BUMBLEBEE, CarUtilities.eStat.BLASTER, true);

            Assert.True(blaster.IsCompleted);
            Assert.Equal(1, missions.Missions.Count(x => x != null && x.IsCompleted));

            missions.CollectReward(0);
            missions.CollectReward(0);
            StandIn.Step();

            Assert.Equal(hardCurrency + 5, PlayerFunds.GetAmount<HardCurrency>());
            Assert.True(FTUXManager.Instance.BlasterUpgradeMissionCompleted);
            BaseMission offered = missions.Missions[0];
            Assert.NotNull(offered);
            Assert.DoesNotContain(FTUXManager.FTUX_MISSION_KEY, offered.ConfigData.Key);
            Assert.Equal(0, offered.CurrentProgress);
            Assert.Equal(offered.ConfigData.Key, SaveManager.Instance.Load("CURRENT_MISSION0_KEY", null));
        }

        [Fact]
        public void ProgressPastTheObjectiveCompletesTheMission()
        {
            SaveCurrentMission(0, "MissionHighMultiplier");
            MissionDataManager missions = Launch();

            // The score multiplier jumps from 3 to 5 over the objective of 4.
            Dispatch("OBJECT_ID_KEY", "CURRENT_SCORE_MULTIPLIER", "NEW_VALUE_KEY", 3);
            Dispatch("OBJECT_ID_KEY", "CURRENT_SCORE_MULTIPLIER", "NEW_VALUE_KEY", 5);

            Assert.True(missions.Missions[0].IsCompleted);
            Assert.Equal(4, missions.Missions[0].CurrentProgress);
            Assert.Equal(4, SaveManager.Instance.Load("MissionHighMultiplier_PROGRESS", 0));
        }

        [Fact]
        public void ACollectedMissionPaysItsCoinsAndLeavesItsSlotEmptyForItsCooldown()
        {
            SaveCurrentMission(1, "MissionRoadTrip");
            MissionDataManager missions = Launch();
            FTUXManager.Instance.CompletedPhase(eFTUXStateId.FIRST_LOOP_STATE);
            int coins = PlayerFunds.GetAmount<SoftCurrency>();

            for (int run = 0; run < 3; run++)
            {
                Dispatch("MISSION_KEY", "MissionRoadTrip", "ADDED_VALUE_KEY", 1);
            }

            missions.CollectReward(1);
            StandIn.Step(10);

            // Tier 0 pays 100 coins, looked up at the first boss.
            Assert.Equal(coins + 100, PlayerFunds.GetAmount<SoftCurrency>());
            Assert.Null(missions.Missions[1]);
            Assert.Equal(1, missions.ShortestTimerIndex());
            Assert.InRange(missions.TimeUntilTimerIsDone(1).TotalHours, 1.99, 2.0);
            Assert.Equal(0, SaveManager.Instance.Load("MissionRoadTrip_PROGRESS", -1));
        }

        [Fact]
        public void AMissionProgressesInARunFromTheStart()
        {
            // A player past the onboarding whose first mission is a high score multiplier plays a run from the start, clear of
            // the start's walls.
            Launch();
            FTUXManager.Instance.SkipFTUX();
            SaveCurrentMission(0, "MissionHighMultiplier");
            PlayerPrefs.Save();
            RestartSingletons();
            Assert.Equal(0, Program.Main(new[] { "--action", "GO_TO_GAME_SCENE", "--steer", "0.95", "--seconds", "30", "--save", m_DataPath }));

            // The multiplier that the run's distance reached is the mission's progress, kept in the save.
            BaseMission mission = MissionDataManager.Instance.Missions[0];
            Assert.Equal("MissionHighMultiplier", mission.ConfigData.Key);
            Assert.True(mission.CurrentProgress > 1);
            Assert.Equal(mission.CurrentProgress, SaveManager.Instance.Load("MissionHighMultiplier_PROGRESS", 0));
        }

        [Fact]
        public void TheFtuxPhasesUnlockMissionsThenEventsInTheirOrder()
        {
            MissionDataManager missions = Launch();
            FTUXManager ftux = FTUXManager.Instance;

            Assert.True(ftux.IsFirstLoop);
            Assert.False(ftux.AreMissionsUnlocked);
            Assert.All(missions.Missions, Assert.Null);

            ftux.CompletedPhase(eFTUXStateId.FIRST_LOOP_STATE);
            Assert.True(ftux.AreMissionsUnlocked);
            Assert.False(ftux.HasSeenMissions);

            ftux.CompletedPhase(eFTUXStateId.SECOND_LOOP_STATE);
            ftux.CompletedPhase(eFTUXStateId.THIRD_LOOP_STATE);
            Assert.Same(eFTUXStateId.FOURTH_LOOP_STATE, ftux.CurrentPhase);
            Assert.True(ftux.HasSeenMissions);
            Assert.True(ftux.AreEventsUnlocked);

            Assert.True(eFTUXStateId.COMPLETED_STATE > eFTUXStateId.FOURTH_LOOP_STATE);
            Assert.True(eFTUXStateId.THIRD_LOOP_STATE <= eFTUXStateId.FOURTH_LOOP_STATE);
            Assert.False(eFTUXStateId.SECOND_LOOP_STATE < eFTUXStateId.FIRST_LOOP_STATE);
        }
    }
}
