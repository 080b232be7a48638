using UnityEngine;

namespace TelraTia.BBDrift.ScriptableObjects
{
    /// <summary>
    /// Colour-ramp settings of a volume of the level, kept as an asset. The game names it only (an alias in
    /// GameModeMultiTypeBossState) and reads none of it.
    /// </summary>
    public class MaterialRampsVolumeSettingsSO : ScriptableObject
    {
    }
}
