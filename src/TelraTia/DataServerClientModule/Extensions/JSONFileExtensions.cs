namespace TelraTia.DataServerClientModule.Extensions
{
    using TelraTia.JsonUtilities;

    /// <summary>
    /// Remote (Swrve) data for configuration files.
    /// </summary>
    public static class JSONFileExtensions
    {
        /// <summary>
        /// Applies the Swrve resources of the given resource version to the configuration.
        /// </summary>
        public static void UpdateFromSwrve(this JSONFile configuration, string version)
        {
            // Swrve is a stand-in that never serves resources (no remote data): the configuration keeps its values.
        }
    }
}
