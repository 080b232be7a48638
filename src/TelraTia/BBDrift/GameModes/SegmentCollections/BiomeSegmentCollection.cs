using System.Collections.Generic;

namespace TelraTia.BBDrift.GameModes.SegmentCollections
{
    /// <summary>
    /// The segments of one game mode, per biome.
    /// </summary>
    public class BiomeSegmentCollection : Dictionary<eBiomeId, GameModeSegmentCollection>
    {
    }
}
