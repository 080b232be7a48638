using System;
using System.Collections;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Utilities;
using TelraTia.Configurations.JSON;
using UnityEngine;
using Xunit;

namespace BBDrift.Tests
{
    /// <summary>Play statistics and trusted time; the save and localization rules they rest on.</summary>
    public class ServicesTests : GameTest
    {
        /// <summary>Quits and starts the game again: the world and the singletons go, the saved values are read back from disk.</summary>
        private void RestartGame()
        {
            StandIn.Reset(m_DataPath);
            RestartSingletons();
        }

        [Fact]
        public void LoopCountersAndAppLaunchesSurviveARestart()
        {
            GameStatistics statistics = Singleton<GameStatistics>.Instance;
            statistics.LoopsCompleted++;
            statistics.LoopsCompleted++;
            statistics.LoopsSinceAds = 2;

            RestartGame();

            statistics = Singleton<GameStatistics>.Instance;
            Assert.Equal(2, statistics.NumAppLaunches);
            Assert.Equal(2, statistics.LoopsCompleted);
            Assert.Equal(2, statistics.LoopsSinceAds);
            Assert.Equal(-1, statistics.LoopsSinceStatUpgrade);
        }

        [Fact]
        public void DeviceClockSetBackIsCaught()
        {
            // First session: the validator stores the device time and uptime; the clock has not moved.
            var validator = new GameObject("DeviceTimeValidator").AddComponent<DeviceTimeValidator>();
            int modified = 0;
            validator.OnDeviceTimeModified += () => modified++;
            validator.OnCharacterSelectLoaded();
            StandIn.Step(10);
            Assert.Equal(0, modified);

            // The last session saved a device time an hour later than the clock reads now: the clock was set back.
            SaveManager.Instance.Save("LastKnownDeviceTime", DateTime.Now.AddHours(1).ToString());
            RestartGame();

            validator = new GameObject("DeviceTimeValidator").AddComponent<DeviceTimeValidator>();
            validator.OnDeviceTimeModified += () => modified++;
            StandIn.Step(1);
            validator.OnCharacterSelectLoaded();
            Assert.Equal(1, modified);

            // Caught once: the stored time is reset to now, and coming back to the app does not report it again.
            validator.gameObject.SendMessage("OnApplicationPause", false);
            StandIn.Step(1);
            Assert.Equal(1, modified);
        }

        [Fact]
        public void InternetTimeFallsBackWhenTheTimeServerDoesNotAnswer()
        {
            DateTime received = DateTime.MaxValue;
            Exception error = null;
            InternetTime.AsyncGetInternetTime((time, exception) => { received = time; error = exception; });

            StandIn.Step(170);
            Assert.Null(error);
            StandIn.Step(20);
            Assert.NotNull(error);
            Assert.NotEqual(DateTime.MaxValue, received);
        }

        [Fact]
        public void SavedValuesRoundTripAndMissingOnesGiveTheDefault()
        {
            SaveManager save = SaveManager.Instance;
            Assert.Equal(7, save.Load("COUNT", 7));
            Assert.True(save.Load("FLAG", true));
            Assert.Equal("none", save.Load<string>("NAME", "none"));
            Assert.Null(save.Load("NAME", null));
            Assert.True(save.FTUXFirstLaunch);

            save.Save("COUNT", 3);
            save.Save("FLAG", false);
            save.Save("NAME", "Bumblebee");
            save.FTUXFirstLaunch = false;
            RestartGame();

            save = SaveManager.Instance;
            Assert.Equal(3, save.Load("COUNT", 7));
            Assert.False(save.Load<bool>("FLAG", true));
            Assert.Equal("Bumblebee", save.Load("NAME", null));
            Assert.False(save.FTUXFirstLaunch);

            save.Remove("COUNT");
            Assert.False(save.ContainsKey("COUNT"));
            Assert.Equal(7, save.Load("COUNT", 7));
        }

        [Fact]
        public void LocalizationShowsTheTextOrTheKeyAndGivesLanguageCodes()
        {
            LocalizationManager localization = LocalizationManager.Instance;
            Assert.Equal("EN", localization.Language);
            Assert.Equal("PLAY", localization.GetLocalizedString(LocalizationUtilities.PLAY_BUTTON_KEY));
            Assert.Equal("NO_SUCH_KEY", localization.GetLocalizedString("NO_SUCH_KEY"));
            Assert.Equal("ZH_HANT", localization.GetLanguageCodeFromSystemLanguage(SystemLanguage.ChineseTraditional, "EN"));
            Assert.Equal("EN", localization.GetLanguageCodeFromSystemLanguage(SystemLanguage.Unknown, "EN"));

            // A URL map keyed by language code answers for the device's language.
            var urls = new LocalizedUrl();
            urls.Load(new Hashtable { { "FR", "https://fr.example" }, { "EN", "https://en.example" }, { "DEFAULT", "https://example" } });
            Assert.Equal("https://en.example", urls.Url);
        }
    }
}
