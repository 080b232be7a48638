/*
 * Sets up one character tile on a continue screen, showing the character's portrait, weapon and
 * armor levels, evolve level and either a free, hard-currency or ad continue offer, or a locked
 * look. Initialize is the single entry point: it loads the portrait atlas, picks one of four
 * Initialize*State methods based on unlock status and the continue type, then styles the stats by
 * the character's difficulty. The continue type stored there is read again by the button down and
 * up handlers to swap between normal and pressed colour ramps. A selection reaches the caller
 * through the stored callback with the character value, and the pulse tween started for easy
 * characters is killed on destroy.
 */
using TelraTia.BBDrift;
using static TelraTia.BBDrift.CarUtilities;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Configs;
using TelraTia.Extensions;
using DG.Tweening;
using System;
using TMPro;
using UnityEngine;

public class BackupCharacterPanel : MonoBehaviour
{
    /// <summary>
    /// How the offered continue is paid for; it selects which state initializer runs and which ramp
    /// pair the button press toggles between.
    /// </summary>
    public enum eContinueType
    {
        FREE,
        HARD_CURRENCY,
        AD
    }

    [SerializeField]
    private AlriLix m_CharacterPortrait;

    [SerializeField]
    private AlriLix m_BoxOverlay;

    [SerializeField]
    private MultiColorRamp m_MultiRamp;

    [SerializeField]
    private AlriLix m_LevelHighlight;

    [SerializeField]
    private MenuFrame m_BoxGlow;

    [SerializeField]
    private GameObject m_LockedIcon;

    [SerializeField]
    private UIButton m_SelectButton;

    [SerializeField]
    private TextMeshPro m_CurrencyCost;

    [SerializeField]
    private BoundedText m_PanelTextBox;

    [SerializeField]
    private MultiColorRampInitilizer m_EvolveLevel;

    [SerializeField]
    private AlriLix m_EvolveNumber;

    [SerializeField]
    private MultiColorRamp m_FTUXMultiRampHighlight;

    [SerializeField]
    private GameObject m_HardCurrencyIcon;

    [SerializeField]
    private GameObject m_WatchAdIcon;

    [Header("Stat Display")]
    [SerializeField]
    private TextMeshPro m_CurrentBlasterLevel;

    [SerializeField]
    private TextMesh m_CurrentBlasterLevelBackground;

    [SerializeField]
    private AlriLix m_BlasterIcon;

    [SerializeField]
    private TextMeshPro m_CurrentArmorLevel;

    [SerializeField]
    private TextMesh m_CurrentArmorLevelBackground;

    [SerializeField]
    private AlriLix m_ArmorIcon;

    [SerializeField]
    private Material m_EasyFontAsset;

    [SerializeField]
    private Material m_MediumFontAsset;

    [SerializeField]
    private Material m_HardFontAsset;

    /// <summary>
    /// Ramp keys come in normal/pressed pairs that OnButtonDown and OnButtonUp swap between; the AD
    /// pair holds the same keys as the FREE pair, so ad and free tiles look alike.
    /// </summary>
    private const string FREE_RAMP_KEY = "CharacterBox_Green";

    private const string FREE_PRESSED_RAMP_KEY = "CharacterBox_GreenPress";

    private const string AD_RAMP_KEY = "CharacterBox_Green";

    private const string AD_PRESSED_RAMP_KEY = "CharacterBox_GreenPress";

    private const string ACTIVE_RAMP_KEY = "CharacterBox_Pink";

    private const string ACTIVE_PRESSED_RAMP_KEY = "CharacterBox_PinkPress";

    private const string LOCKED_RAMP_KEY = "No Color Ramp";

    private const float MAX_MULTIPLY_VALUE = 1.3f;

    private const string MULTIPLY_PROPERTY_NAME = "_Multiplier";

    private const float SHINE_WAVE_DURATION = 1f;

    private const float BUTTON_MULTIPLY_VALUE = 1.25f;

    private const string GREYSCALE_SHADER = "AlriLix/Greyscale";

    private const float MAX_TIME_TO_KILL_BOSS_FOR_RECOMMEND = 30f;

    private const int MAX_ENTITY_DIFFICULTY_EASY_LEVEL = 1;

    private const int MAX_ENTITY_DIFFICULTY_MEDIUM_LEVEL = 2;

    private const float MAX_REMAINING_POINT_RATIO = 10f;

    private const string FREE_CONTINUE_LOCALIZED_KEY = "STORE_FREE_MSG";

    /// <summary>
    /// Halves the RGB channels at full alpha, so a locked portrait is drawn at 50% brightness.
    /// </summary>
    private readonly Color PORTRAIT_DARKEN = new Color(0.5f, 0.5f, 0.5f, 1f);

    private eCars m_Character;

    /// <summary>
    /// Stays HARD_CURRENCY for a locked character, because Initialize only overwrites it when the
    /// character is unlocked.
    /// </summary>
    private eContinueType m_ContinueType = eContinueType.HARD_CURRENCY;

    /// <summary>
    /// Left null for a locked character, so OnCharacterSelected then does nothing.
    /// </summary>
    private Action<eCars> m_OnSelected;

    /// <summary>
    /// Kept so OnDestroy can kill the infinite-loop pulse started for easy characters.
    /// </summary>
    private Tweener m_PulseTween;

    public Transform HintAnchor
    {
        get { return m_PanelTextBox.transform; }
    }

    public eCars Character
    {
        get { return m_Character; }
    }

    /// <summary>
    /// The pulse tween loops forever, so it must be killed here or it would keep running after this
    /// panel is gone.
    /// </summary>
    void OnDestroy()
    {
        if (m_PulseTween != null)
        {
            m_PulseTween.Kill();
            m_PulseTween = null;
        }
    }

    public void Initialize(eCars character, Action<eCars> onSelected, eContinueType continueType, int currencyCost = 0)
    {
        m_Character = character;
        // Builds the atlas path from the asset name, e.g. a name of "X" gives
        // "SpriteAtlases/InGame/Characters/X/CharacterSelect_X/CharacterSelect_XData".
        string assetName = m_Character.ToString().EnumToAssetName();
        string collectionPath = string.Format("SpriteAtlases/InGame/Characters/{0}/CharacterSelect_{1}/CharacterSelect_{1}Data",
            assetName, assetName);
        AlriLixAtlasData newCollection = AssetBundleHelper.Instance.GetAssetFromBundle<AlriLixAtlasData>(
            "bumblebee_resources",
            collectionPath,
            false);
        // The portrait mask material is reset after the atlas switch so it matches the newly
        // loaded collection.
        m_CharacterPortrait.SwitchCollection(newCollection);
        m_CharacterPortrait.SpriteId = 1;
        m_CharacterPortrait.GetComponent<WorldSpaceMask>().SetMaterial();
        bool characterUnlocked = PlayerCarsDataManager.Instance.HasUnlockedCharacter(m_Character);

        // The callback and continue type are stored only for unlocked characters; locked ones get
        // the locked look, with the select button hidden.
        if (characterUnlocked)
        {
            m_OnSelected = onSelected;
            m_ContinueType = continueType;
            if (continueType == eContinueType.FREE)
            {
                InitializeFreeState();
            }
            else if (continueType == eContinueType.HARD_CURRENCY)
            {
                InitializeHardCurrencyState(currencyCost);
            }
            else
            {
                InitializeAdState();
            }
        }
        else
        {
            InitializeLockedState();
        }

        // Runs for every state, including locked, so the overlay always uses the 1.25 multiplier.
        m_BoxOverlay.MeshRenderer.material.SetFloat(MULTIPLY_PROPERTY_NAME, BUTTON_MULTIPLY_VALUE);
        // Stat styling runs for locked characters too, so levels and difficulty colours show even
        // when the tile cannot be chosen.
        SetCharacterRecommendedState(characterUnlocked, m_Character);
    }

    public void SetButtonActive(bool isEnabled)
    {
        // Cancelling first drops any press still in progress before the enabled state changes.
        m_SelectButton.CancelButton();
        m_SelectButton.SetEnabled(isEnabled);
    }

    private void InitializeHardCurrencyState(int currencyCost)
    {
        m_ContinueType = eContinueType.HARD_CURRENCY;
        m_MultiRamp.SetRamp(ACTIVE_RAMP_KEY);
        // The sprite name shows the next evolution level, e.g. a current level of 2 gives
        // "FlatLV3_Grayscale".
        m_EvolveNumber.CurrentSprite = string.Format("FlatLV{0}_Grayscale",
                (PlayerCarsDataManager.Instance.CurrentEvolutionLevel(m_Character) + 1));
        SetButtonCallbacks();
        m_PanelTextBox.gameObject.SetActive(false);
        m_CurrencyCost.gameObject.SetActive(true);
        m_CurrencyCost.text = currencyCost.ToString();
        m_HardCurrencyIcon.SetActive(true);
        m_WatchAdIcon.SetActive(false);
    }

    private void InitializeLockedState()
    {
        m_MultiRamp.SetRamp(LOCKED_RAMP_KEY);
        m_LockedIcon.SetActive(true);
        m_PanelTextBox.gameObject.SetActive(false);
        m_SelectButton.gameObject.SetActive(false);
        m_EvolveLevel.gameObject.SetActive(false);
        m_HardCurrencyIcon.SetActive(false);
        m_CharacterPortrait.color = PORTRAIT_DARKEN;
        m_WatchAdIcon.SetActive(false);
    }

    private void InitializeFreeState()
    {
        m_PanelTextBox.gameObject.SetActive(true);
        m_CurrencyCost.gameObject.SetActive(false);
        ((FTUXUIButton)m_SelectButton).EnableFtuxAsset(true);
        m_PanelTextBox.UpdateText(LocalizationManager.Instance.GetLocalizedString(FREE_CONTINUE_LOCALIZED_KEY));
        m_MultiRamp.SetRamp(FREE_RAMP_KEY);
        m_EvolveNumber.CurrentSprite = string.Format("FlatLV{0}_Grayscale",
                (PlayerCarsDataManager.Instance.CurrentEvolutionLevel(m_Character) + 1));
        m_FTUXMultiRampHighlight.SetRamp(FREE_PRESSED_RAMP_KEY);
        SetButtonCallbacks();
        m_HardCurrencyIcon.SetActive(false);
        m_WatchAdIcon.SetActive(false);
    }

    private void InitializeAdState()
    {
        m_MultiRamp.SetRamp(FREE_RAMP_KEY);
        m_CurrencyCost.gameObject.SetActive(false);
        m_PanelTextBox.gameObject.SetActive(false);
        m_HardCurrencyIcon.SetActive(false);
        m_WatchAdIcon.SetActive(true);
        m_EvolveNumber.CurrentSprite = string.Format("FlatLV{0}_Grayscale",
                (PlayerCarsDataManager.Instance.CurrentEvolutionLevel(m_Character) + 1));
        SetButtonCallbacks();
    }

    /// <summary>
    /// Only the level and difficulty styling is applied; the availability flag is passed in but not
    /// read.
    /// </summary>
    private void SetCharacterRecommendedState(bool isCharacterAvailable, eCars character)
    {
        SetCurrentLevel(character, GetDifficulty(character));
    }

    private void SetButtonCallbacks()
    {
        // Removing the handlers before adding them keeps one subscription each even if Initialize
        // runs more than once on the same panel; removing a handler that is not attached has no
        // effect.
        m_SelectButton.ButtonFiredResponse -= OnCharacterSelected;
        m_SelectButton.ButtonDownResponse -= OnButtonDown;
        m_SelectButton.ButtonUpResponse -= OnButtonUp;

        m_SelectButton.ButtonFiredResponse += OnCharacterSelected;
        m_SelectButton.ButtonDownResponse += OnButtonDown;
        m_SelectButton.ButtonUpResponse += OnButtonUp;
    }

    private void OnCharacterSelected()
    {
        if (m_OnSelected != null)
        {
            m_OnSelected(m_Character);
        }
    }

    /// <summary>
    /// Swaps to the pressed ramp that matches the stored continue type; OnButtonUp restores the
    /// matching normal ramp.
    /// </summary>
    private void OnButtonDown()
    {
        if (m_ContinueType == eContinueType.FREE)
        {
            m_MultiRamp.SetRamp(FREE_PRESSED_RAMP_KEY);
        }
        else if (m_ContinueType == eContinueType.HARD_CURRENCY)
        {
            m_MultiRamp.SetRamp(ACTIVE_PRESSED_RAMP_KEY);
        }
        else
        {
            m_MultiRamp.SetRamp(AD_PRESSED_RAMP_KEY);
        }
    }

    private void OnButtonUp()
    {
        if (m_ContinueType == eContinueType.FREE)
        {
            m_MultiRamp.SetRamp(FREE_RAMP_KEY);
        }
        else if (m_ContinueType == eContinueType.HARD_CURRENCY)
        {
            m_MultiRamp.SetRamp(ACTIVE_RAMP_KEY);
        }
        else
        {
            m_MultiRamp.SetRamp(AD_RAMP_KEY);
        }
    }

    /// <summary>
    /// Writes the weapon and health levels as text, then picks a font material by difficulty and
    /// applies the style's highlight sprite, text and icon colours and evolve ramp profile.
    /// </summary>
    private void SetCurrentLevel(eCars car, sCharacterDifficultyStyle style)
    {
        PlayerCarsDataManager playerCarsManager = PlayerCarsDataManager.Instance;
        PlayerCarsDataManager.CarStats stats = playerCarsManager.GetCarStats(car);

        m_CurrentBlasterLevel.text = stats.WeaponData.Level.ToString();
        m_CurrentArmorLevel.text = stats.HealthData.Level.ToString();

        Material newMaterial = null;

        switch (style.Difficulty)
        {
            case eCharacterDifficulty.EASY:
                newMaterial = m_EasyFontAsset;
                // Easy characters get a portrait pulse: the multiplier tweens to 1.3 over one
                // second and yoyos back forever, with sine easing, in late update and independent
                // of time scale so it keeps running while the game is paused.
                m_PulseTween = m_CharacterPortrait.MeshRenderer.material.DOFloat(MAX_MULTIPLY_VALUE, MULTIPLY_PROPERTY_NAME, 1f)
                        .SetLoops(-1, LoopType.Yoyo)
                        .SetEase(Ease.InOutSine)
                        .SetUpdate(UpdateType.Late, true);
                break;
            case eCharacterDifficulty.MEDIUM:
                newMaterial = m_MediumFontAsset;
                break;
            case eCharacterDifficulty.HARD:
                newMaterial = m_HardFontAsset;
                break;
        }
        m_LevelHighlight.SwitchSprite(style.HighlightSpriteID);
        m_CurrentBlasterLevel.fontMaterial = newMaterial;
        m_CurrentBlasterLevelBackground.color = style.StatBackgroundTextColor;
        m_CurrentArmorLevel.fontMaterial = newMaterial;
        m_CurrentArmorLevelBackground.color = style.StatBackgroundTextColor;
        m_ArmorIcon.MeshRenderer.material.color = style.StatIconColor;
        m_BlasterIcon.MeshRenderer.material.color = style.StatIconColor;
        m_EvolveLevel.SetProfile(style.LevelIconRampProfile, false);
    }
}
