/*
 * Shows the previously selected character on the select screen: it sets the name and one-based
 * level text, loads that character's sprite atlas from the "bumblebee_resources" bundle, and falls
 * back to the BUMBLEBEE atlas when the first lookup returns null. Each AlriLix slot then gets the
 * atlas and a sprite id, and the GameObject's BoxCollider is resized to enclose every slot
 * renderer.
 */
using UnityEngine;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Configs;
using TelraTia.Extensions;

public class CharacterUI : MonoBehaviour
{
    public const string CHARACTER_ATLAS_PATH_FORMAT = "SpriteAtlases/InGame/Characters/{0}/CharacterSelect_{1}/CharacterSelect_{1}Data";
    #region UI

    [SerializeField] private AlriLix[] m_CurrentPlayerSprites;
    [SerializeField] private TextMesh m_CharacterName;
    [SerializeField] private TextMesh m_CharacterLevel;

    #endregion
    #region Public Methods

    public void LoadPlayerData()
    {
        CarUtilities.eCars car = PlayerCarsDataManager.Instance.PreviouslySelectedCharacter();
        CarStatsConfiguration.CarStatConfigData carStatConfig = PlayerCarsDataManager.Instance.Config.Cars[car];
        // Evolution levels are zero-based here, so level 0 displays as "1".
        m_CharacterLevel.text = (PlayerCarsDataManager.Instance.CurrentEvolutionLevel(carStatConfig) + 1).ToString();
        m_CharacterName.text = LocalizationUtilities.CAR_TYPE_TOSTRING[car];
        string carType = TelraTia.Extensions.EnumExtensions.EnumToAssetName(car.ToString());
        // The same asset name fills both placeholders, so a name N gives
        // "SpriteAtlases/InGame/Characters/N/CharacterSelect_N/CharacterSelect_NData".
        string path = string.Format(CHARACTER_ATLAS_PATH_FORMAT, carType, carType);
        AlriLixAtlasData atlasData = AssetBundleHelper.Instance.GetAssetFromBundle<AlriLixAtlasData>("bumblebee_resources", path, false);

        // Parallel to the sprite slots; an entry stays null for an empty slot or when no atlas was
        // found, and the bounds loop skips it.
        MeshRenderer[] renderers = new MeshRenderer[m_CurrentPlayerSprites.Length];
        if (atlasData == null)
        {
            carType = TelraTia.Extensions.EnumExtensions.EnumToAssetName(CarUtilities.eCars.BUMBLEBEE.ToString());
            path = string.Format(CHARACTER_ATLAS_PATH_FORMAT, carType, carType);
	    	atlasData = AssetBundleHelper.Instance.GetAssetFromBundle<AlriLixAtlasData>("bumblebee_resources", path, false);
        }

        if (atlasData != null)
        {
            for (int i = 0; i < m_CurrentPlayerSprites.Length; i++)
            {
                if (m_CurrentPlayerSprites[i] != null)
                {
                    m_CurrentPlayerSprites[i].AtlasData = atlasData;
                    // The sprite id is the slot index, so slot order must match sprite order in
                    // the atlas.
                    m_CurrentPlayerSprites[i].SpriteId = i;
                    renderers[i] = m_CurrentPlayerSprites[i].MeshRenderer;
                }
            }
        }
        // A default Bounds sits at the origin with zero size, so the first renderer replaces it
        // instead of being encapsulated, which would stretch the box to the origin.
        Bounds bounds = new Bounds();
        bool hasBounds = false;
        foreach (var item in renderers)
        {
            if (item != null)
            {
                if (hasBounds)
                {
                    bounds.Encapsulate(item.bounds);
                }
                else
                {
                    bounds = item.bounds;
                    hasBounds = true;
                }
            }
        }
        // With no renderer found, the collider gets zero center and zero size.
        BoxCollider boxCollider = gameObject.GetComponent<BoxCollider>();


        boxCollider.center = bounds.center;
        boxCollider.size = bounds.size;
    }

    #endregion
}
