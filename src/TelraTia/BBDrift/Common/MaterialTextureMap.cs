/*
 * An asset that stores material–texture pairs so textures can be detached from materials and later
 * put back. ClearTextureReferences sets the main texture of every listed material to null.
 * RestoreTextureReferences reassigns the stored texture and skips pairs whose stored texture is
 * null, so those stay cleared.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
namespace TelraTia.BBDrift.Common
{
	[CreateAssetMenu(fileName = "MaterialTextureMap",menuName = "ScriptableObjects/TBBDrift/MaterialTextureMap",order = 1)]
	public class MaterialTextureMap : ScriptableObject {

		public const string MATERIAL_TEXTURE_MAP_PATH = "Assets/OtherResources/ScriptableObjects/MaterialTextureMap.asset";

		[Serializable]
		public struct sMaterialTexturePair
		{
			public Material Material;
			public Texture Texture;

			public sMaterialTexturePair(Material material,Texture texture)
			{
				Material = material;
				Texture = texture;
			}
		}

		public List<string> m_ReferenceSources = new List<string>();

		public List<sMaterialTexturePair> m_MaterialTexturePairs = new List<sMaterialTexturePair>();
		
		public void ClearTextureReferences()
		{
			for (int i = 0; i < m_MaterialTexturePairs.Count; i++)
			{
				// Every pair needs a non-null Material; the stored Texture is left in the pair so
				// that restoring can reuse it.
				m_MaterialTexturePairs[i].Material.mainTexture = null;
			}
		}

		public void RestoreTextureReferences()
		{
			for (int i = 0; i < m_MaterialTexturePairs.Count; i++)
			{
				if (m_MaterialTexturePairs[i].Texture != null)
				{
					m_MaterialTexturePairs[i].Material.mainTexture = m_MaterialTexturePairs[i].Texture;
				}
			}
		}
	}
}
