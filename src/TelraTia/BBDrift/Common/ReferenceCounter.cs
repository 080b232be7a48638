using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift.Common
{
    /// <summary>
    /// Counts the users of each loaded asset. An asset nobody uses any more is unloaded at once when
    /// <see cref="UnloadAssetOnZero"/> is set, else flagged and unloaded by <see cref="UnloadFlagged"/>.
    /// </summary>
    public class ReferenceCounter : SingletonComponent<ReferenceCounter>
    {
        #region Fields

        [SerializeField]
        private bool m_UnloadAssetOnZero = false;

        private readonly Dictionary<Object, int> m_References = new Dictionary<Object, int>();
        private readonly List<Object> m_Flagged = new List<Object>();

        #endregion

        #region Properties

        public bool UnloadAssetOnZero
        {
            get { return m_UnloadAssetOnZero; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Adds users to a loaded asset.
        /// </summary>
        public void OnAssetLoaded(Object asset, int count = 1)
        {
            if (asset == null)
            {
                return;
            }

            int references;
            m_References.TryGetValue(asset, out references);
            m_References[asset] = references + count;
            m_Flagged.Remove(asset);
        }

        /// <summary>
        /// Removes one user of the asset, or all of them when forced; at zero the asset is unloaded or flagged.
        /// </summary>
        public void UnloadAsset(Object asset, bool force)
        {
            int references;
            if (asset == null || !m_References.TryGetValue(asset, out references))
            {
                return;
            }

            references = force ? 0 : references - 1;

            if (references > 0)
            {
                m_References[asset] = references;
                return;
            }

            m_References.Remove(asset);

            if (m_UnloadAssetOnZero)
            {
                Unload(asset);
            }
            else if (!m_Flagged.Contains(asset))
            {
                m_Flagged.Add(asset);
            }
        }

        /// <summary>
        /// Unloads the assets that reached zero users.
        /// </summary>
        public void UnloadFlagged()
        {
            for (int i = 0; i < m_Flagged.Count; i++)
            {
                Unload(m_Flagged[i]);
            }

            m_Flagged.Clear();
        }

        #endregion

        #region Private Methods

        private static void Unload(Object asset)
        {
            // Prefabs (GameObjects and their components) cannot be unloaded one by one: they are only forgotten.
            if (asset != null && !(asset is GameObject) && !(asset is Component))
            {
                Resources.UnloadAsset(asset);
            }
        }

        #endregion
    }
}
