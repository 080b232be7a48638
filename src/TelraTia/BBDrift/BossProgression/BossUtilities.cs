namespace TelraTia.BBDrift.BossProgression
{
    /// <summary>
    /// Boss kinds.
    /// </summary>
    public static class BossUtilities
    {
        public enum eBossTypes
        {
            NONE,
            HELICOPTER,
            MORTAR,
            PLANE,
            MULTI_TYPE
        }
    }
}
