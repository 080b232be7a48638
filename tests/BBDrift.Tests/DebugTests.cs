// The game's log lines reach the console only in builds that define GAME_CONSOLE (its Log* are conditional).
#define GAME_CONSOLE
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using LOD;
using TelraTia.BBDrift;
using TelraTia.BBDrift.DebugDashboard.Samples;
using TelraTia.BBDrift.ExecutionOrder;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BBDrift.Scenes;
using Xunit;

namespace BBDrift.Tests
{
    /// <summary>
    /// God mode, the log console, the show-debug flag and the device tier; then the debug panels'
    /// wiring and the tier's save.
    /// </summary>
    public class DebugTests : GameTest
    {
        public override void Dispose()
        {
            ExecutionOrderParent.IsGameSceneRunning = false;
            StandIn.SetTouches();
            Event.current.mousePosition = Vector2.zero;
            GameConsole.ShowConsole = false;
            DisplayDebugButtons.SetButtonState(true);
            base.Dispose();
        }

        #region Helpers

        /// <summary>The texts the console keeps (it shows them only through IMGUI).</summary>
        private static List<string> ConsoleLines()
        {
            var lines = new List<string>();
            var contents = (IList)typeof(GameConsole).GetField("m_ConsoleContents", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            foreach (object line in contents)
            {
                lines.Add((string)line.GetType().GetField("log").GetValue(line));
            }
            return lines;
        }

        /// <summary>Five fingers laid on the screen and lifted, one frame each.</summary>
        private static void FiveFingerTap()
        {
            var touches = new Touch[5];
            foreach (TouchPhase phase in new[] { TouchPhase.Began, TouchPhase.Ended })
            {
                for (int i = 0; i < touches.Length; i++)
                {
                    touches[i] = new Touch { fingerId = i, position = new Vector2(100f * (i + 1), 500f), phase = phase };
                }
                StandIn.SetTouches(touches);
                StandIn.Step();
            }
            StandIn.SetTouches();
        }

        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform);
            return child.AddComponent<T>();
        }

        #endregion

        #region Debug tools

        [Fact]
        public void GodModeToggleStaysOffInThisBuildAndThePlayerStillTakesDamage()
        {
            GodModeDebug godMode = null;
            UIButton button = null;
            TextMeshPro label = null;
            // A player past the onboarding.
            SingletonComponent<TelraTia.BBDrift.FTUX.FTUXManager>.Instance.SkipFTUX();
            var scene = new PlayerScene(s =>
            {
                // The debug panel's god mode button and the god mode mark on the car, as the scene holds them.
                button = Child<UIButton>(s.Root, "GodModeButton");
                label = Child<TextMeshPro>(button.gameObject, "Label");
                var text = button.gameObject.AddComponent<TextMeshProBoundedText>();
                SetField(text, "m_TextMeshPro", label);
                godMode = button.gameObject.AddComponent<GodModeDebug>();
                SetField(godMode, "m_Button", button);
                SetField(godMode, "m_Text", text);
                Child<GodModeDisplay>(s.Car.gameObject, "GodModeMark");
            });
            scene.Start();
            Assert.Equal("OFF", label.text);
            Assert.Null(scene.Car.GetComponentInChildren<GodModeDisplay>(true));

            // Pressed: the toggle has no god mode behind it (its state is hard-coded off), so a crash still hurts.
            button.OnButtonFire();
            Assert.Equal("OFF", label.text);
            scene.Health.Hit(30f);
            Assert.Equal(scene.Health.MaxHealth - 30f, scene.Health.CurrentHealth);
        }

        [Fact]
        public void ConsoleKeepsTheLogLinesAndOpensOnAFiveFingerTap()
        {
            GameConsole.ShowConsole = false;
            GameConsole console = GameConsole.Instance;
            GameConsole.LogInfo("Configs loaded");
            GameConsole.LogError("Segment missing");
            List<string> lines = ConsoleLines();
            Assert.Equal(new[] { "Configs loaded", "Segment missing" }, lines.GetRange(lines.Count - 2, 2));

            // Four fingers do not open it; the fifth finger's lift does.
            StandIn.SetTouches(new Touch { fingerId = 3, position = new Vector2(300f, 500f), phase = TouchPhase.Began });
            StandIn.Step();
            StandIn.SetTouches(new Touch { fingerId = 3, position = new Vector2(300f, 500f), phase = TouchPhase.Ended });
            StandIn.Step();
            Assert.False(GameConsole.ShowConsole);
            FiveFingerTap();
            Assert.True(GameConsole.ShowConsole);
        }

        [Fact]
        public void ShowDebugFlagShowsOrHidesTheConsoleWindowThatBlocksTouchesUnderIt()
        {
            GameConsole console = GameConsole.Instance;
            GameConsole.ShowConsole = true;
            // A finger over the middle of the console window (it covers 1/1.3 of the screen from y = 100).
            Event.current.mousePosition = new Vector2(540f, 600f);

            DisplayDebugButtons.SetButtonState(false);
            console.SendMessage("OnGUI");
            Assert.False(DisplayDebugButtons.DisplayDebugButton);
            Assert.True(TouchManager.Instance.IsHandlingTouches);
            Assert.False(SaveManager.Instance.Load("ShowDebug", true));

            DisplayDebugButtons.SetButtonState(true);
            console.SendMessage("OnGUI");
            Assert.False(TouchManager.Instance.IsHandlingTouches);
            Event.current.mousePosition = new Vector2(540f, 1900f);
            console.SendMessage("OnGUI");
            Assert.True(TouchManager.Instance.IsHandlingTouches);
            Assert.True(SaveManager.Instance.Load("ShowDebug", false));
        }

        [Fact]
        public void DeviceTierIsChosenFromThePerformanceScoreAndSaved()
        {
            int told = 0;
            LODManager.Instance.OnScoreDetermined = () => told++;
            Assert.Equal(LODManager.eLODLevels.NONE, LODManager.CurrentTier);

            // 9000 and 20000 bound the medium tier.
            LODManager.PerformanceScore = 12000;
            Assert.Equal(LODManager.eLODLevels.MEDIUM, LODManager.CurrentTier);
            Assert.Equal((int)LODManager.eLODLevels.MEDIUM, SaveManager.Instance.Load("CURRENT_PERFORMANCE", -1));
            Assert.Equal(1, told);
        }

        #endregion

        #region Rules

        [Fact]
        public void ASavedTierIsKeptOverLaterScoresAndTheGameTreatsEveryDeviceAsLowTier()
        {
            SaveManager.Instance.Save("CURRENT_PERFORMANCE", (int)LODManager.eLODLevels.HIGH);
            LODManager.Instance.OnScoreDetermined = () => { };
            Assert.Equal(LODManager.eLODLevels.HIGH, LODManager.CurrentTier);
            Assert.False(LODManager.DisplayPerformanceScore);

            LODManager.PerformanceScore = 100;
            Assert.Equal(100, LODManager.PerformanceScore);
            Assert.Equal(LODManager.eLODLevels.HIGH, LODManager.CurrentTier);
            Assert.True(HardwareManager.Instance.IsLowEndDevice());
        }

        [Fact]
        public void ShownDashboardWiresItsDropdownSliderAndFieldsAndHiddenItUnwiresThem()
        {
            var panel = new GameObject("SampleDashboard");
            panel.SetActive(false);
            var input = Child<InputField>(panel, "Input");
            var dropdown = Child<Dropdown>(panel, "Dropdown");
            var slider = Child<Slider>(panel, "Slider");
            var sliderInput = Child<InputField>(panel, "SliderInput");
            var toggle = Child<Toggle>(panel, "Toggle");
            var button = Child<Button>(panel, "Button");
            var output = Child<Text>(panel, "Output");
            var dashboard = panel.AddComponent<SampleDashboard>();
            SetField(dashboard, "m_SampleInput", input);
            SetField(dashboard, "m_SampleDropdown", dropdown);
            SetField(dashboard, "m_SampleSlider", slider);
            SetField(dashboard, "m_SampleSliderInput", sliderInput);
            SetField(dashboard, "m_SampleToggle", toggle);
            SetField(dashboard, "m_SampleButton", button);
            SetField(dashboard, "m_OutputText", output);
            panel.SetActive(true);

            Assert.Equal(new[] { "Option 1", "Option 2", "Option 3" }, dropdown.options.ConvertAll(o => o.text));
            Assert.Equal(0, dropdown.value);
            dropdown.value = 2;
            Assert.Equal("Option 3", output.text);

            // The slider shows its value in its field; a number typed there moves the slider within its range.
            slider.value = 0.25f;
            Assert.Equal(".25", sliderInput.text);
            sliderInput.text = "0.5";
            sliderInput.onEndEdit.Invoke(sliderInput.text);
            Assert.Equal(0.5f, slider.value);
            Assert.Equal("0.5", output.text);
            sliderInput.text = "7";
            sliderInput.onEndEdit.Invoke(sliderInput.text);
            Assert.Equal(1f, slider.value);
            Assert.Equal("1", sliderInput.text);
            sliderInput.text = "abc";
            sliderInput.onEndEdit.Invoke(sliderInput.text);
            Assert.Equal(1f, slider.value);
            Assert.Equal("1", sliderInput.text);

            // The name field drops what is not a letter, digit or space.
            input.text = "Bee_Bot 7!";
            Assert.Equal("BeeBot 7", output.text);

            panel.SetActive(false);
            Assert.False(dropdown.interactable);
            Assert.False(slider.interactable);
            Assert.Empty(dropdown.options);
            output.text = "";
            slider.value = 0f;
            button.onClick.Invoke();
            toggle.isOn = true;
            Assert.Equal("", output.text);
        }

        #endregion
    }
}
