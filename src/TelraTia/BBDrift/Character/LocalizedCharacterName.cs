/*
 * Shows a character's title sprite from a per-language atlas stored in the asset bundle. The atlas
 * path is built from the current language code and a serialized atlas index. Any language code
 * containing "ZH" uses the "ZH_HANT" atlas, and an atlas missing for the current language is
 * replaced by the "EN" one. The sprite is set in Awake and again whenever ChangeCharacterData
 * supplies a new atlas index and sprite ID.
 */
using UnityEngine;

namespace TelraTia.BBDrift.Character
{
    public class LocalizedCharacterName : MonoBehaviour
    {
        private const string CHINESE_CODE_PREFIX = "ZH";
        private const string CHINESE_CODE_OVERRIDE = "ZH_HANT";
        /// <summary>
        /// With code "EN" and index 2 this gives
        /// "SpriteAtlases/InGame/CharacterTitles/CharacterTitles_EN_2/CharacterTitles_EN_2Data".
        /// </summary>
        private const string NAME_ATLAS_PATH_FORMAT = "SpriteAtlases/InGame/CharacterTitles/CharacterTitles_{0}_{1}/CharacterTitles_{0}_{1}Data";
        //================================================================================
        // Variables
        //--------------------------------------------------------------------------------
        [SerializeField]
        private AlriLix m_Asset;
        [SerializeField]
        private int m_AtlasIndex;
        [SerializeField]
        private int m_SpriteID;

        //================================================================================
        // Properties
        //--------------------------------------------------------------------------------
        private string AtlasPath
        {
            // Built on every access, so a refresh after a language change picks up the new code.
            get { return string.Format(NAME_ATLAS_PATH_FORMAT, GetLanguageCode(), m_AtlasIndex); }
        }

        //================================================================================
        // Initialization
        //--------------------------------------------------------------------------------
        private void Awake()
        {
            RefreshCharacterNameAtlas();
        }

        //================================================================================
        // Character Name Atlas
        //--------------------------------------------------------------------------------
        public void ChangeCharacterData(int atlasIndex, int spriteID)
        {
            // Both values are stored before the refresh, which reads them through AtlasPath and
            // m_SpriteID.
            m_AtlasIndex = atlasIndex;
            m_SpriteID = spriteID;
            RefreshCharacterNameAtlas();
        }

        public void RefreshCharacterNameAtlas()
        {
            if (m_Asset != null)
            {
                AlriLixAtlasData atlas = AssetBundleHelper.Instance.GetAssetFromBundle<AlriLixAtlasData>("bumblebee_resources", AtlasPath, false);
                if (atlas == null)
                {
                    // The fallback keeps the same atlas index and only swaps in "EN".
                    atlas = AssetBundleHelper.Instance.GetAssetFromBundle<AlriLixAtlasData>("bumblebee_resources", string.Format(NAME_ATLAS_PATH_FORMAT, "EN", m_AtlasIndex), false);
                }

                // If neither atlas is found, the current sprite is left unchanged.
                if (atlas != null)
                {
                    m_Asset.SwitchCollectionAndSprite(atlas, m_SpriteID);
                }
            }
        }

        private string GetLanguageCode()
        {
            // The check is case-sensitive and matches "ZH" anywhere in the code, so "ZH",
            // "ZH_HANS" and "ZH_HANT" all map to "ZH_HANT".
            if (LocalizationManager.Instance.Language.Contains(CHINESE_CODE_PREFIX))
            {
                return CHINESE_CODE_OVERRIDE;
            }

            return LocalizationManager.Instance.Language;
        }
    }
}
