namespace TelraTia.BBDrift
{
    /// <summary>
    /// The game's timer.
    /// </summary>
    public class BBDriftTimer : Timer
    {
        public BBDriftTimer(float duration) : base(duration, true)
        {
        }

        public BBDriftTimer(float duration, bool useScaledTime) : base(duration, useScaledTime)
        {
        }
    }
}
