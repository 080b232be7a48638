/*
 * Contract for an age gate view's close callback and the on/off switches for its optional
 * elements, including a full-screen close button.
 */
using System;

namespace TelraTia.AgeGates.UI {

    public interface IAgeGateViewUI {

        Action CloseButtonAction { get; set; }
        bool ShowChallengeMessage { get; set; }
        bool ShowCloseButton { get; set; }
        bool ShowLeavingAppDisclaimer { get; set; }
        bool FullScreenCloseButtonEnabled { get; set; }

    }
}
