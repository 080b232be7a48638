namespace TelraTia.BBDrift.FTUX
{
    /// <summary>
    /// The onboarding steps of the first runs (the field names are the values, as named in the FTUX config and saved
    /// in the onboarding statuses).
    /// </summary>
    public class eFTUXOnboardingStateId : TypeSafeEnum
    {
        public static readonly eFTUXOnboardingStateId RAMMERS = new eFTUXOnboardingStateId();
        public static readonly eFTUXOnboardingStateId MORTAR = new eFTUXOnboardingStateId();
        public static readonly eFTUXOnboardingStateId ROBOT_NAVIGATE = new eFTUXOnboardingStateId();
        public static readonly eFTUXOnboardingStateId COMPLETED = new eFTUXOnboardingStateId();

        /// <summary>
        /// Registers the ids before any of the members below is used (a string may be converted before a field is read).
        /// </summary>
        static eFTUXOnboardingStateId()
        {
        }

        /// <summary>
        /// The id of the given name; an unknown name throws.
        /// </summary>
        public static implicit operator eFTUXOnboardingStateId(string value)
        {
            return CastedImplicitOperator<eFTUXOnboardingStateId>(value);
        }
    }
}
