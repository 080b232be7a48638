/*
 * Lists asset paths to load, grouped into segment types, prefabs and materials, plus boss entries
 * that pair a boss subtype with its path. The class has no logic, so all it does is store what is
 * set on the asset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift.Common
{
    [CreateAssetMenu(fileName = "LoadingList", menuName = "ScriptableObjects/TBBDrift/LoadingList", order = 1)]
    public class LoadingList : ScriptableObject
    {
        /// <summary>
        /// Serializable so boss entries are saved with the asset and can be edited in the
        /// inspector. The constructor lets code build entries directly.
        /// </summary>
        [System.Serializable]
        public class BossAsset
        {
            public BossDataManager.eBossSubType Type;
            public string Path;
            
            public BossAsset(BossDataManager.eBossSubType type, string path)
            {
                Type = type;
                Path = path;
            }
        }

        /// <summary>
        /// Every list starts empty rather than null, so code can add to a newly created asset
        /// without checking first.
        /// </summary>
        public List<string> segments = new List<string>();
        public List<string> prefabs = new List<string>();
        public List<string> materials = new List<string>();
        public List<string> planeSegments = new List<string>();
        public List<string> mortarSegments = new List<string>();
        public List<string> heliSegments = new List<string>();
        public List<BossAsset> bosses = new List<BossAsset>();
    }
}
