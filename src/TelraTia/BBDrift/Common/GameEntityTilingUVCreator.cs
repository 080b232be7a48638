namespace TelraTia.BBDrift.Common
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Game entity to tied together all the assets necessary for Road UVs.
    /// This was used to create and initilize all assets. 
    /// </summary>
    [RequireComponent(typeof(BezierPath))]
    public class GameEntityTilingUVCreator : MonoBehaviour
    {
        public const int PATH_MESH_NUM_SECTIONS = 50;
        public const string MATERIAL_KEY = "MATERIAL_KEY";
        /// <summary>
        /// Prefab file path under Assets/Resources; {0} takes the prefab file name.
        /// </summary>
        private const string PREFAB_PATH_FORMAT = "Assets/Resources/Prefabs/GameEntities/RoadEdges/SpecialPieces/{0}.prefab";
        // Determines which order to place the Colored Edge of the Special Piece. (See ACS_Chasm Prefab) Will only be applicable if the Colored Edge needs to swap with the small tiles
        public bool m_IsLayerOrderFlipped;
        public bool m_Flip;
        /// <summary>
        /// Identifier used until one is set in the inspector.
        /// </summary>
        public string m_Id = "newPrefab";
        /// <summary>
        /// Tiling types that make up this piece.
        /// </summary>
        public List<GameEntityTilingUV.eTilingType> m_TiledPieces = new List<GameEntityTilingUV.eTilingType>();
    }
}
