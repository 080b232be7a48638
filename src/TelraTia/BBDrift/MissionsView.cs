namespace TelraTia.BBDrift
{
    /// <summary>
    /// The missions screen; the nav bar knows it by its class, to mark its own button and hide the missions badge.
    /// </summary>
    public class MissionsView : View
    {
    }
}
