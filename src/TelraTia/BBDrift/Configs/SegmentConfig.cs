namespace TelraTia.BBDrift.Configs
{
    using System.Collections.Generic;
    using TelraTia.BBDrift.Common;
    using TelraTia.JsonUtilities;
    using UnityEngine;
    using static CarUtilities;

    public class SegmentConfig : GameplayABTestableConfiguration
    {
        public const string DATA_SERVER_CLIENT_KEY = "SegmentConfig";

        public struct SegmentOverrideData
        {
            public string ID;
            public bool IsDisabled;
            public MinMaxInt Difficulty;
            public List<ePickup> BoostsRequired;
            // If we want to replace the segment with another segment
            public string OverrideSegmentID;

            public Segment OverrideSegment;
        }

        public struct sSegmentSpacingData
        {
            public string GameModeType;
            // A table that tells as how many spacing segments to insert per 10 difficulty levels
            // [Difficulty/10] -> number of spacing segments to insert. 
            // *This include duplicates. Plus this does not gurantee that the spawned segments will all differ
            public List<int> NumberOfSpacingSegmentPer10DifficultyTable;

            // segment names to be treated as spacing segments
            public List<string> Segments;
        }

        public SegmentConfiguration ActiveConfig;

        public override string Filename => DATA_SERVER_CLIENT_KEY;

        protected override void LoadFromJsonFile(JSONFile jsonFile)
        {
            if (jsonFile != null)
            ActiveConfig = JsonConvert.Deserialize<SegmentConfiguration>(jsonFile.ToJson());
        }

        public struct SegmentConfiguration
        {
            public List<SegmentOverrideData> OverrideData;
            public List<sSegmentSpacingData> SegmentSpacingData;
        }
    }
}
