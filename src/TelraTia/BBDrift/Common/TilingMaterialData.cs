/*
 * Asset listing, per tiling type, width, offsets, depth, material name, ramp color and UV
 * settings; GetTilingData turns the list into a dictionary keyed by tiling type for lookup.
 */
namespace TelraTia.BBDrift.Common
{
    using UnityEngine;
    using System.Collections.Generic;

    /// <summary>
    /// Mapping of tiling types to their material data
    /// </summary>
    [CreateAssetMenuAttribute(fileName = "TilingMaterialData",
                              menuName = "ScriptableObjects/TBBDrift/TilingMaterialData",
                              order = 3)]
    public class TilingMaterialData : ScriptableObject
    {
        [System.Serializable]
        public class TilingData
        {
            [HideInInspector]
            public string name;
            public GameEntityTilingUV.eTilingType UV_Key;

            public float m_Width;
            public float m_SelfOffset;
            public float m_LeftOffset;
            public float m_RightOffset;
            public float m_SingularOffset;
            public float m_ZDepth;
            public string m_Material;
            public Color m_RampColor;
            public bool m_UseSpriteMap;
            public Vector2 m_UVMin;
            public Vector2 m_UVMax;
            public bool m_SwapAxis;
            public Vector2 m_WorldUVTiling;
        }

        public List<TilingData> TilingMaterialDataList = new List<TilingData>();

        public Dictionary<GameEntityTilingUV.eTilingType, TilingData> GetTilingData()
        {
            // A new dictionary is built on each call.
            Dictionary<GameEntityTilingUV.eTilingType, TilingData> dicTilingData = new Dictionary<GameEntityTilingUV.eTilingType, TilingData>();
            for (int i = 0; i < TilingMaterialDataList.Count; i++)
            {
                // Duplicate keys are not an error: the first entry for a type wins and later ones
                // are ignored, so two entries for one type return only the earlier one.
                if (!dicTilingData.ContainsKey(TilingMaterialDataList[i].UV_Key))
                {
                    dicTilingData.Add(TilingMaterialDataList[i].UV_Key, TilingMaterialDataList[i]);
                }
            }

            return dicTilingData;
        }
    }
}
