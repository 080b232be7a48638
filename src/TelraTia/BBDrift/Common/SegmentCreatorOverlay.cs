/*
 * Holds overlay settings for drawing segments under design; lane count, lane width and the
 * underlay flag are static, so every overlay and the editor gizmo read the same values.
 */
namespace TelraTia.BBDrift.Common
{
    using UnityEngine;

    /// <summary>
    /// Holds the overlay settings used when drawing segments being designed
    /// </summary>
    public class SegmentCreatorOverlay : MonoBehaviour
    {        
        private const string DIVIDER_MATERIAL = "Assets/OtherResources/Materials/SegmentCreator.mat";
        private const float DIVIDER_SIZE = 0.1f;

        /// <summary>
        /// 7 lanes of 2.5 give a 17.5-wide drawing area.
        /// </summary>
        public static int m_NumberOfLanes = 7;
        public static float m_LaneWidth = 2.5f;

        public static bool m_ShowUnderlay = true;

        public int m_SegmentLength = 1;
        public Color m_DividerColor = Color.red;

        private void OnEnable()
        {
            RefreshOverlay();
        }

        public void RefreshOverlay()
        {
        }
    }
}
