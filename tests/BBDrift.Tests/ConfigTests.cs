using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Enemy;
using TelraTia.BBDrift.GameScene;
using TelraTia.Configurations;
using TelraTia.Configurations.JSON;
using TelraTia.JsonUtilities;
using TelraTia.SeededRandom;
using UnityEngine;
using Xunit;

namespace BBDrift.Tests
{
    /// <summary>Remote configs, region filters, URL maps, the RandomInitializer and their rules.</summary>
    public class ConfigTests : GameTest
    {
        private static void RegisterData(string key, string json) => StandIn.RegisterResource("Configs/" + key, new TextAsset(json));

        private static JSONFile Parse(string json)
        {
            JSONFile file = ScriptableObject.CreateInstance<JSONFile>();
            file.FromJson(json);
            return file;
        }

        private readonly List<string> m_Log = new List<string>();

        private void OnLog(string text, string stackTrace, LogType type) => m_Log.Add(text);

        public override void Dispose()
        {
            Application.logMessageReceived -= OnLog;
            base.Dispose();
        }

        [Fact]
        public void ConfigurationLoadsItsDataFileAndReloadsWhenSwrveStarts()
        {
            FuelConfiguration config = Singleton<FuelDataManager>.Instance.FuelConfig;
            int updates = 0;
            config.Updated += c => updates++;

            // Resources/Configs/Fuel.json, numbers read into the struct's int and float fields.
            Assert.Equal(5, config.ActiveConfig.InventoryCapacity);
            Assert.Equal(10, config.ActiveConfig.RefillIntervalInMinutes);
            Assert.Equal(168f, config.ActiveConfig.FasterRefillDuration);

            // Swrve's start reloads a copy of the current file; the stand-in serves no remote data.
            SwrveComponent.m_OnSwrveInitialized();
            Assert.Equal(1, updates);
            Assert.Equal(5, config.ActiveConfig.InventoryCapacity);
        }

        [Theory]
        [InlineData("fr-FR", 5)]
        [InlineData("en-US", 3)]
        [InlineData("", 1)]
        public void RegionOverridesApplyForThePlayersCountry(string culture, int expectedCost)
        {
            RegisterData("Fuel", @"{ ""CostPerRun"": 1, ""Regions"": [
                { ""Countries"": [""*""], ""Overrides"": { ""CostPerRun"": 3 } },
                { ""Countries"": [""FR"", ""BE""], ""Overrides"": { ""CostPerRun"": 5 } },
                { ""Countries"": [""XX""], ""Overrides"": { ""CostPerRun"": 4 } } ] }");
            CultureInfo previous = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(culture);
            try
            {
                // The player's country (the device's region here) picks its override; "*" matches any known country,
                // and no country ("XX") matches nothing.
                Assert.Equal(expectedCost, Singleton<FuelDataManager>.Instance.FuelConfig.ActiveConfig.CostPerRun);
            }
            finally
            {
                CultureInfo.CurrentCulture = previous;
            }
        }

        [Fact]
        public void UrlMapsAnswerForThePlatformAndLocaleOrTheirDefault()
        {
            Hashtable urls = Parse(@"{ ""IOS"": ""https://apple/app"", ""GOOGLEPLAY"": ""https://play/app"", ""DEFAULT"": ""https://web/app"" }").Values;
            Assert.Equal("https://play/app", NewPlatformUrl(urls).Url);
            Assert.Equal("https://web/app", NewPlatformUrl(Parse(@"{ ""IOS"": ""https://apple/app"", ""DEFAULT"": ""https://web/app"" }").Values).Url);

            Hashtable pages = Parse(@"{ ""EN"": ""https://help/en"", ""EN_GB"": ""https://help/en-gb"", ""DEFAULT"": ""https://help"" }").Values;
            LocalizationManager localization = LocalizationManager.Instance;
            LocalizedUrl help = new LocalizedUrl();
            help.Load(pages);
            Assert.Equal("https://help/en", help.Url);
            localization.UseCustomLocale = true;
            localization.CustomLocale = "GB";
            Assert.Equal("https://help/en-gb", help.Url);
            help.Load(Parse(@"{ ""FR"": ""https://help/fr"", ""DEFAULT"": ""https://help"" }").Values);
            Assert.Equal("https://help", help.Url);
        }

        private static PlatformSpecificUrl NewPlatformUrl(Hashtable table)
        {
            PlatformSpecificUrl url = new PlatformSpecificUrl();
            url.Load(table);
            return url;
        }

        [Fact]
        public void SeededRandomTestComponentRepeatsItsDrawsForTheSameSeed()
        {
            List<string> log = m_Log;
            Application.logMessageReceived += OnLog;
            GameObject RunCheck(List<string> lines)
            {
                // As the scene holds it: the seed is set before Awake initialises the root.
                GameObject go = new GameObject("SeededRandomTest");
                go.SetActive(false);
                go.AddComponent<SeededRandomTest>().seed = 42;
                go.SetActive(true);
                log.Clear();
                go.GetComponent<SeededRandomTest>().RandomTest();
                lines.AddRange(log);
                return go;
            }

            var first = new List<string>();
            var second = new List<string>();
            Object.Destroy(RunCheck(first));
            StandIn.Step();
            RunCheck(second);

            Assert.Equal(42, Root.Seed);
            Assert.Contains("Root seed:42", first);
            Assert.Equal(first, second);

            // Key R logs the next two draws of the component's stream.
            log.Clear();
            StandIn.PressKey(KeyCode.R);
            StandIn.Step();
            Assert.Equal(2, log.Count);
        }

        [Fact]
        public void RandomInitializerSeedsTheRootFromItsDataOrTheClock()
        {
            RandomInitializer initializer = ScriptableObject.CreateInstance<RandomInitializer>();
            RegisterData("SeededRandom", @"{ ""Seed"": 1234 }");
            initializer.Load();
            Assert.Equal(1234, Root.Seed);

            // The shipped data has no seed: every session gets its own.
            StandIn.Reset(m_DataPath);
            initializer = ScriptableObject.CreateInstance<RandomInitializer>();
            initializer.Load();
            Assert.True(initializer.IsInitialized);
            Assert.NotEqual(1234, Root.Seed);
        }

        [Fact]
        public void ConfigListsFallBackToTheirDefaultsEntryByEntry()
        {
            RegisterData("MortarConfig", @"{ ""MissileDamage"": [30, 40], ""AimTimeRange"": [[2, ""fast""], [5]] }");
            RegisterData("DynamicHardCurrencyConfig", @"{ ""BasicWeights"": { ""1"": 50, ""4"": 50 } }");

            MortarConfig mortar = ConfigLoader.Instance.MortarConfig;
            Assert.Same(mortar, ConfigLoader.Instance.MortarConfig);
            Assert.Equal(new List<float> { 30f, 40f }, mortar.MissileDamage);
            // A value that does not parse takes the default's; an entry that is not a pair is dropped.
            Assert.Equal(new List<Vector2> { new Vector2(2f, 3f) }, mortar.AimTimeRange);
            // Missing keys keep the defaults.
            Assert.Equal(new List<Vector2> { new Vector2(0.5f, 1f) }, mortar.ShotIntervalRange);
            Assert.Equal(4, mortar.MinShotPatterns);

            DynamicHardCurrencyConfig crystals = ConfigLoader.Instance.HardCurrencyConfig;
            Assert.Equal(new Dictionary<int, float> { { 1, 50f }, { 4, 50f } }, crystals.BasicHardCurrencyWeights);
            Assert.Equal(4, crystals.AdWatchCurrencyWeights.Count);

            RegisterData("RoadConfig", @"{ ""SingleLaneGainChance"": 0.1, ""DoubleLaneGainChance"": 0.6 }");
            RoadConfig road = ScriptableObject.CreateInstance<RoadConfig>();
            road.Load();
            Assert.Equal(0.6f, road.DoubleLaneGainChance);
            Assert.Equal(0.75f, road.UpLaneDirectionChance);
        }

        [Fact]
        public void JsonFileKeepsNumbersAsDoublesWritesWholeNumbersAndClonesDeeply()
        {
            JSONFile file = Parse(@"{ ""Count"": 3, ""Ratio"": 2.5, ""Start"": ""2020-01-01T00:00:00"", ""Levels"": [1, { ""On"": true }] }");

            Assert.IsType<double>(file.Values["Count"]);
            Assert.Equal(2.5, file.Values["Ratio"]);
            Assert.Equal("2020-01-01T00:00:00", file.Values["Start"]);
            Assert.Equal(3, file.GetIntValue("Count", 0));
            Assert.Equal(7f, file.GetFloatValue("Missing", 7f));
            // Whole numbers are written without a fraction, so they read back into int fields.
            Assert.Equal(3, JsonConvert.Deserialize<FuelConfiguration.FuelConfig>(Parse(@"{ ""CostPerRun"": 3 }").ToJson()).CostPerRun);

            JSONFile copy = file.Clone();
            ((Hashtable)((ArrayList)copy.Values["Levels"])[1])["On"] = false;
            copy.Values["Count"] = 4.0;
            Assert.Equal(true, ((Hashtable)((ArrayList)file.Values["Levels"])[1])["On"]);
            Assert.Equal(3.0, file.Values["Count"]);
        }
    }
}
