/*
 * At Awake, or from the inspector context menu, loads an AlriLix atlas data asset by name from the
 * "bumblebee_resources" bundle and switches m_Sprite to that atlas and m_SpriteName. An optional
 * custom material then replaces the sprite's material and receives its texture.
 */
using UnityEngine;

namespace TelraTia.BBDrift.Common
{
	public class BundleSpriteLoader :MonoBehaviour
	{
        [SerializeField]
        private AlriLix m_Sprite;
        [SerializeField]
        private string m_AtlasName;
        [SerializeField]
        private string m_SpriteName;

        [SerializeField]
        private Material m_CustomMaterial;

        void Awake()
        {
            LoadSprite();
        }

        [ContextMenu("LoadSprite")]
        void LoadSprite()
        {
            AlriLixAtlasData atlas = null;

            // Bundles are loaded only in play mode, so in edit mode the atlas stays null and the
            // context menu changes nothing.
            if (Application.isPlaying)
            {
                atlas = AssetBundleHelper.Instance.GetAssetFromBundle<AlriLixAtlasData>("bumblebee_resources", m_AtlasName);
            }

            if(atlas != null)
            {
                m_Sprite.SwitchCollectionAndSprite(atlas, m_SpriteName);

                if (m_CustomMaterial != null)
                {
                    // The texture is copied before the swap, so the custom material shows the
                    // sprite's atlas; because this writes to the referenced Material object
                    // itself, every other user of it sees the new texture.
                    m_CustomMaterial.mainTexture = m_Sprite.MeshRenderer.sharedMaterial.mainTexture;
                    m_Sprite.MeshRenderer.sharedMaterial = m_CustomMaterial;
                }
            }
        }
	}
}
