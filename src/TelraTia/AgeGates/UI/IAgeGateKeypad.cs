/*
 * Contract for a keypad that reports released buttons as strings and can be made non-interactable.
 */
using System;

namespace TelraTia.AgeGates.UI {

    public interface IAgeGateKeypad {

        Action<string> ButtonReleased { get; set; }
        bool IsInteractable { get; set; }
    }
}
