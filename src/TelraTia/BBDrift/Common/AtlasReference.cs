/*
 * Assigns textures fetched at runtime to materials and hands them back later. Each serialized
 * entry pairs a Material with a texture path. Loading asks the LoadingManager for each path on
 * behalf of this gameObject and sets the result as the material's main texture. Unloading returns
 * the same paths, and OnDestroy unloads automatically.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;

namespace TelraTia.BBDrift.Common
{
	public class AtlasReference : MonoBehaviour 
	{
        [System.Serializable]
        public struct sMaterialReference
        {
            public Material Material;
            public string TexturePath;

            public sMaterialReference(Material material, string texturePath)
            {
                Material = material;
                TexturePath = texturePath;
            }
        }

        private const string TEXTURE_PATH = "SpriteAtlases/InGame/DynamicLoading";

        /// <summary>
        /// Guards unloading so textures are returned once per load and never when none were
        /// requested.
        /// </summary>
        private bool m_HasTextureReferences = false;

        [SerializeField]
        private List<sMaterialReference> m_MaterialReferences = new List<sMaterialReference>();
        public List<sMaterialReference> MaterialReferences { get { return m_MaterialReferences; } }

        private void OnDestroy()
        {
            // Unloading goes through LoadingManager.Instance, so it is skipped once either
            // singleton is gone.
            if (SingletonComponent<ReferenceCounter>.IsInstanceNull ||
                SingletonComponent<LoadingManager>.IsInstanceNull)
            {
                return;
            }

            UnloadTextureReferences();
        }

        public void LoadTextureReferences()
        {
            // null the variable out before we need it.
            Texture2D tempTexture = null;
            for (int i = 0; i < m_MaterialReferences.Count; i++)
            {
                // load it.
                tempTexture = SingletonComponent<LoadingManager>.Instance.GetTexture(m_MaterialReferences[i].TexturePath, gameObject);
                // if it's not null, set it.
                if (tempTexture != null)
                {
                    // The list indexer returns a struct copy, but Material is a reference, so the
                    // material object itself changes.
                    m_MaterialReferences[i].Material.mainTexture = tempTexture;
                }
                else
                {
                    Debug.LogWarning(m_MaterialReferences[i].TexturePath + " is not loaded!", gameObject);
                }
            }
            // Set even if some entries failed, so a later unload returns every listed path.
            m_HasTextureReferences = true;
        }

        public void UnloadTextureReferences()
        {
            if (m_HasTextureReferences)
            {
                for (int i = 0; i < m_MaterialReferences.Count; i++)
                {
                    // unload it.
                    SingletonComponent<LoadingManager>.Instance.ReturnTexture(m_MaterialReferences[i].TexturePath, gameObject);
                }
            }
            m_HasTextureReferences = false;
        }
	}
}
