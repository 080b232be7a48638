using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TelraTia.BBDrift.DebugDashboard
{
    /// <summary>
    /// Wires the debug panels' controls: dropdowns of named options, and sliders paired with an input field that
    /// shows the slider's value and sets it when an edit ends.
    /// </summary>
    public static class DebugDashboardUtility
    {
        #region Dropdowns

        /// <summary>
        /// Fills the dropdown with the options, selects the named one (the first when it is not there) and then
        /// listens to the player's choices.
        /// </summary>
        public static void LoadDropdown(Dropdown dropdown, List<string> options, string selected, UnityAction<int> onValueChanged = null)
        {
            dropdown.ClearOptions();
            dropdown.AddOptions(options);
            dropdown.value = Mathf.Max(0, options.IndexOf(selected));
            dropdown.interactable = true;

            if (onValueChanged != null)
            {
                dropdown.onValueChanged.AddListener(onValueChanged);
            }
        }

        /// <summary>
        /// Stops listening to the dropdown and locks it; its options are removed when asked.
        /// </summary>
        public static void ClearDropdown(Dropdown dropdown, bool clearOptions = false)
        {
            dropdown.onValueChanged.RemoveAllListeners();
            dropdown.interactable = false;

            if (clearOptions)
            {
                dropdown.ClearOptions();
            }
        }

        #endregion

        #region Sliders

        /// <summary>
        /// Listens to the slider's changes and to the edits of its input field.
        /// </summary>
        public static void LoadSlider(Slider slider, UnityAction<float> onSliderValueChanged, InputField input, UnityAction<string> onInputValueChanged)
        {
            slider.interactable = true;
            slider.onValueChanged.AddListener(onSliderValueChanged);

            input.interactable = true;
            input.onEndEdit.AddListener(onInputValueChanged);
        }

        /// <summary>
        /// Stops listening to the slider and its input field and locks them.
        /// </summary>
        public static void ClearSlider(Slider slider, InputField input)
        {
            slider.onValueChanged.RemoveAllListeners();
            slider.interactable = false;

            input.onEndEdit.RemoveAllListeners();
            input.interactable = false;
        }

        /// <summary>
        /// Shows the slider's new value in its input field.
        /// </summary>
        public static void OnSliderValueChanged(float value, InputField input, string format)
        {
            input.text = value.ToString(format);
        }

        /// <summary>
        /// Sets the slider to the number typed (kept in the slider's range); the field then shows the slider's
        /// value, which is returned. Text that is not a number leaves the slider as it was.
        /// </summary>
        public static float OnInputValueChanged(string text, Slider slider, InputField input, string format)
        {
            float value;
            if (float.TryParse(text, out value))
            {
                slider.value = value;
            }

            input.text = slider.value.ToString(format);
            return slider.value;
        }

        #endregion

        #region Input Fields

        /// <summary>
        /// Lets letters, digits and spaces into a name field; any other character is dropped.
        /// </summary>
        public static char OnNameInputValidateInput(string text, int charIndex, char addedChar)
        {
            if (char.IsLetterOrDigit(addedChar) || addedChar == ' ')
            {
                return addedChar;
            }

            return '\0';
        }

        #endregion
    }
}
