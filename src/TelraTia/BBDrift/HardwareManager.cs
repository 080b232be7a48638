using LOD;
using UnityEngine;

namespace TelraTia.BBDrift
{
    /// <summary>
    /// Classifies the device: its performance tier (from the LOD manager) and whether its screen is a tablet's.
    /// </summary>
    public class HardwareManager : Singleton<HardwareManager>
    {
        private const float TABLET_MIN_DIAGONAL_INCHES = 6.5f;

        /// <summary>
        /// Low-end devices load synchronously and skip effects.
        /// </summary>
        public bool IsLowEndDevice()
        {
            return SingletonComponent<LODManager>.Instance.IsLowTierDevice();
        }

        /// <summary>
        /// True when the screen's diagonal, from its size in pixels and its DPI, is a tablet's.
        /// </summary>
        public bool IsTablet()
        {
            float width = Screen.width / HardwareUtilities.ScreenDPI();
            float height = Screen.height / HardwareUtilities.ScreenDPI();
            float diagonal = Mathf.Sqrt(width * width + height * height);

            return diagonal >= TABLET_MIN_DIAGONAL_INCHES;
        }
    }
}
