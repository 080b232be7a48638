using System.Collections.Generic;
using TelraTia.BBDrift.Common;

namespace TelraTia.BBDrift.GameModes.SegmentCollections
{
    /// <summary>
    /// The segments of one game mode in one biome, by transition phase. Setting a phase's list notes whether it holds
    /// a single-spawn segment, which the game mode then offers first.
    /// </summary>
    public class GameModeSegmentCollection
    {
        #region Fields

        public bool m_HasSingleSpawnEntry;
        public bool m_HasSingleSpawnMain;
        public bool m_HasSingleSpawnExit;

        private List<Segment> m_EntrySegments = new List<Segment>();
        private List<Segment> m_MainSegments = new List<Segment>();
        private List<Segment> m_ExitSegments = new List<Segment>();

        #endregion

        #region Properties

        public List<Segment> EntrySegments
        {
            get { return m_EntrySegments; }
            set
            {
                m_EntrySegments = value;
                m_HasSingleSpawnEntry = HasSingleSpawn(value);
            }
        }

        public List<Segment> MainSegments
        {
            get { return m_MainSegments; }
            set
            {
                m_MainSegments = value;
                m_HasSingleSpawnMain = HasSingleSpawn(value);
            }
        }

        public List<Segment> ExitSegments
        {
            get { return m_ExitSegments; }
            set
            {
                m_ExitSegments = value;
                m_HasSingleSpawnExit = HasSingleSpawn(value);
            }
        }

        #endregion

        #region Private Methods

        private static bool HasSingleSpawn(List<Segment> segments)
        {
            return segments.Exists(x => x.m_IsSingleSpawn);
        }

        #endregion
    }
}
