/*
 * Editor-side holder for a segment under design, carrying the same type, biome, transition,
 * difficulty, length, single-spawn and boost fields as the Segment asset, plus its asset path and
 * naming formats. When selected it draws a translucent box covering the full play area.
 */
namespace TelraTia.BBDrift.Common
{
    using BBDrift.GameModes;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Component to hold a segment being designed in Editor mode
    /// </summary>
    public class SegmentEditorComponent : MonoBehaviour
    {
        public const string ASSET_FOLDER = "Assets/Resources/Segments";
        private const string BONUS_CRATE_ATTRIBUTE_EXTENSION = "_Bonus";
        private const string CURRENCY_CRATE_KEY = "Currency";
        private const string AMMO_CRATE_KEY = "Ammo";
        protected const string ASSET_NAME_FORMAT = "{0}.asset";
        protected const string ASSET_DIRECTORY_FORMAT = "{0}/{1}/{2}"; //Asset folder / GameModeName / Biome
        protected const string ASSET_PATH_FORMAT = "{0}/{1}"; //Directory / Name
        protected const string ASSET_EXTENSION = ".asset";

        private const string ROBOT_WALL_KEY = "RobotWall";
        private const string BREAKABLE_WALL_KEY = "BreakableWall";
        private const string BARRIER_WALL_KEY = "BarrierWall";

        private const float WALL_CONNECTING_DISTANCE_THRESHOLD = 0.1f;


        [TypeSafeEnum(typeof(eGameModeStateId))]
        public string m_Type;
        public eBiomeId m_Biome;
        public GameModeState.eTransitionState m_TransitionType;
        public MinMaxInt m_Difficulty;
        /// <summary>
        /// Length in segment units, each Segment.UNIT_LENGTH long.
        /// </summary>
        public int m_Length;
        public bool m_IsSingleSpawn;
        public List<CarUtilities.ePickup> m_RequiredUnlockedBoost;

        [HideInInspector]
        public string m_AssetPath;

        public void OnDrawGizmosSelected()
        {
            //Show filler to left and right of visual to see the entire editor area seen in game
            if (SegmentCreatorOverlay.m_ShowUnderlay)
            {
                Gizmos.color = new Color(0.2f, 0.2f, 0.2f, 0.2f);
                // The box is centered at half the segment height so it spans y 0 to the full
                // length; e.g. m_Length 2 gives a box 50 tall centered at 25, and 7 lanes of 2.5
                // make it 17.5 wide, drawn behind at z -10 with near-zero depth.
                Gizmos.DrawCube(new Vector3(0, (Segment.UNIT_LENGTH * m_Length) / 2, -10), new Vector3(SegmentCreatorOverlay.m_NumberOfLanes * SegmentCreatorOverlay.m_LaneWidth, Segment.UNIT_LENGTH * m_Length, 0.01f));
            }
        }
    }
}
