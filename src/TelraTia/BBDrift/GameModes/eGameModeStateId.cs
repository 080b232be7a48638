namespace TelraTia.BBDrift.GameModes
{
    /// <summary>
    /// The string ids of the game modes of a run (the field names are the values, as saved in segments and states).
    /// </summary>
    public class eGameModeStateId : TypeSafeEnum
    {
        public static readonly eGameModeStateId DODGING_STATE = new eGameModeStateId();
        public static readonly eGameModeStateId CHASE_STATE = new eGameModeStateId();
        public static readonly eGameModeStateId ROBOT_STATE = new eGameModeStateId();
        public static readonly eGameModeStateId STARTING_STATE = new eGameModeStateId();
        public static readonly eGameModeStateId FTUX_STATE = new eGameModeStateId();
        public static readonly eGameModeStateId HELICOPTER_STATE = new eGameModeStateId();
        public static readonly eGameModeStateId MORTAR_STATE = new eGameModeStateId();
        public static readonly eGameModeStateId PLANE_STATE = new eGameModeStateId();
        public static readonly eGameModeStateId MULTI_TYPE_BOSS_STATE = new eGameModeStateId();

        /// <summary>
        /// Registers the ids before any of the members below is used (a string may be converted before a field is read).
        /// </summary>
        static eGameModeStateId()
        {
        }

        /// <summary>
        /// Whether the mode is a boss fight.
        /// </summary>
        public static bool IsBoss(eGameModeStateId stateId)
        {
            return stateId == HELICOPTER_STATE || stateId == MORTAR_STATE || stateId == PLANE_STATE || stateId == MULTI_TYPE_BOSS_STATE;
        }

        /// <summary>
        /// Whether the player runs this mode as the robot.
        /// </summary>
        public bool IsRobot()
        {
            return this == ROBOT_STATE || this == PLANE_STATE;
        }

        /// <summary>
        /// Whether the player drives this mode as the car. The multi-type boss is neither: its phases decide.
        /// </summary>
        public bool IsCar()
        {
            return this == DODGING_STATE || this == CHASE_STATE || this == STARTING_STATE || this == FTUX_STATE
                || this == HELICOPTER_STATE || this == MORTAR_STATE;
        }

        /// <summary>
        /// The id of the given name; an unknown name throws.
        /// </summary>
        public static implicit operator eGameModeStateId(string value)
        {
            return CastedImplicitOperator<eGameModeStateId>(value);
        }
    }
}
