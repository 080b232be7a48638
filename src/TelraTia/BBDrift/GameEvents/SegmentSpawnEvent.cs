using UnityEngine;

namespace TelraTia.BBDrift.GameEvents
{
    /// <summary>
    /// Raised when a road segment has been placed: its length in segment units and the object that holds it.
    /// </summary>
    public class SegmentSpawnEvent : IGameEvent
    {
        public string Key { get; set; }

        public int Length { get; set; }

        public GameObject SegmentObject { get; set; }
    }
}
