using System;

namespace TelraTia.BudgeUI
{
    /// <summary>
    /// Public interface which control button component methods required to hook up event callbacks.
    /// </summary>
    public interface IBUIButton
    {
        /// <summary>
        /// Each event passes the sender, so one handler can serve several buttons.
        /// </summary>
        event Action<IBUIButton> Pressed;
        event Action<IBUIButton> Released;
        event Action<IBUIButton> Selected;
        event Action<IBUIButton> Deselected;        
    }
}
