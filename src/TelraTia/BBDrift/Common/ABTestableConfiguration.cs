using TelraTia.Configurations;
using TelraTia.JsonUtilities;

namespace TelraTia.BBDrift.Common
{
    /// <summary>
    /// A remote, A/B-testable configuration, loaded by its file name. Only a configuration that can refresh takes
    /// remote (Swrve) updates after its loads; the others keep what <see cref="DynamicConfiguration.Load"/> gave them.
    /// </summary>
    public abstract class ABTestableConfiguration : SwrveDynamicConfiguration
    {
        /// <summary>
        /// The name of the configuration's data file.
        /// </summary>
        public abstract string Filename { get; }

        /// <summary>
        /// Whether remote updates are applied while the game runs.
        /// </summary>
        protected abstract bool CanRefresh { get; }

        protected override string Key
        {
            get { return Filename; }
        }

        protected abstract override void LoadFromJsonFile(JSONFile jsonFile);

        protected override void OnEnable()
        {
            // A configuration that cannot refresh does not listen for remote updates.
            if (CanRefresh)
            {
                base.OnEnable();
            }
        }

        protected override void OnDisable()
        {
            if (CanRefresh)
            {
                base.OnDisable();
            }
        }
    }
}
