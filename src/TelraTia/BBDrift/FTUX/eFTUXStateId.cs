using System.Collections.Generic;

namespace TelraTia.BBDrift.FTUX
{
    /// <summary>
    /// The phases of the first-time-user experience, one a game loop, compared by their place in <see cref="STATE_ORDER"/>
    /// (the field names are the values, as saved in the phase statuses).
    /// </summary>
    public class eFTUXStateId : TypeSafeEnum
    {
        public static readonly eFTUXStateId FIRST_LOOP_STATE = new eFTUXStateId();
        public static readonly eFTUXStateId SECOND_LOOP_STATE = new eFTUXStateId();
        public static readonly eFTUXStateId THIRD_LOOP_STATE = new eFTUXStateId();
        public static readonly eFTUXStateId FOURTH_LOOP_STATE = new eFTUXStateId();
        public static readonly eFTUXStateId COMPLETED_STATE = new eFTUXStateId();

        /// <summary>
        /// The phases in the order the player goes through them.
        /// </summary>
        public static List<eFTUXStateId> STATE_ORDER = new List<eFTUXStateId>
        {
            FIRST_LOOP_STATE,
            SECOND_LOOP_STATE,
            THIRD_LOOP_STATE,
            FOURTH_LOOP_STATE,
            COMPLETED_STATE
        };

        public static bool operator >=(eFTUXStateId a, eFTUXStateId b)
        {
            return STATE_ORDER.IndexOf(a) >= STATE_ORDER.IndexOf(b);
        }

        public static bool operator <=(eFTUXStateId a, eFTUXStateId b)
        {
            return STATE_ORDER.IndexOf(a) <= STATE_ORDER.IndexOf(b);
        }

        public static bool operator >(eFTUXStateId a, eFTUXStateId b)
        {
            return STATE_ORDER.IndexOf(a) > STATE_ORDER.IndexOf(b);
        }

        public static bool operator <(eFTUXStateId a, eFTUXStateId b)
        {
            return STATE_ORDER.IndexOf(a) < STATE_ORDER.IndexOf(b);
        }
    }
}
