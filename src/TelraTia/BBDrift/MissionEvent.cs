using System.Collections.Generic;
using TelraTia.BBDrift.GameEvents;

namespace TelraTia.BBDrift
{
    /// <summary>
    /// Mission progress: the values (MISSION_KEY, OBJECT_ID_KEY, ADDED_VALUE_KEY, NEW_VALUE_KEY...) that missions read.
    /// </summary>
    public class MissionEvent : IGameEvent
    {
        public Dictionary<string, object> Values { get; private set; }

        public string Key { get; set; }

        public MissionEvent(Dictionary<string, object> values)
        {
            Values = values;
        }
    }
}
