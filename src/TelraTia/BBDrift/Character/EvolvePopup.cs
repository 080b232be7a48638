/*
 * Runs the character evolve popup. TurnOn shows the arrow, enables only the open button and fills
 * the level sprites and multiplier texts from ScoreConfig. Pressing open activates the popup,
 * plays its open timeline through EvolvePopupAnimator, hides the surrounding UI, starts a looping
 * sound and may highlight the evolve button for the first-time flow. Close disables input, plays
 * the close timeline and shows the UI again, and OnPopupClosed deactivates the popup when the
 * animator reports completion. Evolve only disables the popup buttons, re-enables navigation and
 * stops the sound; the button is exposed through EvolveButton for other code to use.
 */
using System.Collections.Generic;

using DG.Tweening;
using UnityEngine;

using MoreApps = TelraTia.MoreApps;
using FTUX = TelraTia.BBDrift.FTUX;
using Configs = TelraTia.BBDrift.Configs;
using Score = TelraTia.BBDrift.Score;
using BCommon = TelraTia.BBDrift.Common;
using Currencies = TelraTia.BBDrift.Currencies;
namespace TelraTia.BBDrift.Character
{
    public class EvolvePopup : MonoBehaviour
    {
        /// <summary>
        /// Formatted with the level number, so level 3 gives "FlatLV3_Grayscale".
        /// </summary>
        public const string LEVEL_SPRITE_NAME = "FlatLV{0}_Grayscale";
        /// <summary>
        /// Key shared by PlayLoopingSFX and both StopLoopingSFX calls; they must match for the loop
        /// to stop.
        /// </summary>
        private const string EVOLVE_POPUP_LOOPING_SFX_KEY = "EvolvePopup";
        /// <summary>
        /// Shader float that SetLevelInfoVisuals sets to LEVEL_INFO_MULTIPLIER_VALUE on every level
        /// info renderer.
        /// </summary>
        private const string MULTIPLY_PROPERTY = "_Multiplier";
        private const float LEVEL_INFO_MULTIPLIER_VALUE = 2f;
        //================================================================================
        // Variables
        //--------------------------------------------------------------------------------
        [SerializeField]
        private GameObject m_ArrowAnchor;
        [SerializeField]
        private GameObject m_PopupAnchor;
        [Space]
        [SerializeField]
        private GameObject m_UpgradeArrowAnchor;
        [Space]
        [SerializeField]
        private List<AlriLix> m_LevelSprites = new List<AlriLix>();
        [SerializeField]
        private List<UIPanel> m_UIPanels = new List<UIPanel>();
        [Space]
        [SerializeField]
        private UIButton m_OpenPopupButton;
        [SerializeField]
        private UIButton m_CloseButton;
        [SerializeField]
        private UIButton m_EvolveButton;
        [SerializeField]
        private UIButton m_NavigateRight;
        [SerializeField]
        private UIButton m_NavigateLeft;
        [SerializeField]
        private UIButton m_TouchBlocker;
        [Space]
        [SerializeField]
        private Collider m_ScrollTouchCollider;
        [Space]
        [SerializeField]
        private BoundedText m_CurrentScoreMultiplierText;
        [SerializeField]
        private BoundedText m_CurrentSoftCurrencyMultiplierText;
        [SerializeField]
        private BoundedText m_NextScoreMultiplierText;
        [SerializeField]
        private BoundedText m_NextScoreMultiplierTextOutline;
        [SerializeField]
        private BoundedText m_NextSoftCurrencyMultiplierText;
        [SerializeField]
        private BoundedText m_NextSoftCurrencyMultiplierTextOutline;
        [SerializeField]
        private EvolveTextScaler[] m_TextScalers;
        [Header("Timeline")]
        [SerializeField]
        private EvolvePopupAnimator m_PopupAnimator;
        [Header("Multiply")]
        [SerializeField]
        private List<Renderer> m_LevelInfoSprites = new List<Renderer>();
        [Header("SFX")]
        [SerializeField]
        private AudioClip m_PopupOpenStartSFX;
        [SerializeField]
        private AudioClip m_PopupOpenLoopSFX;
        [SerializeField]
        private AudioClip m_PopupOpenEndSFX;
        [Header("Color Ramp")]
        [SerializeField]
        private MultiColorRampInitilizer m_ColorRampInitializer;
        /// <summary>
        /// Set from outside and applied to the color ramp each time the popup opens.
        /// </summary>
        private string m_ColorRampProfile;
        //================================================================================
        // Properties
        //--------------------------------------------------------------------------------
        public EvolvePopupAnimator PopupAnimator { get { return m_PopupAnimator; } }

        /// <summary>
        /// Gives other code access to the evolve button; this class's own handler does not close
        /// the popup.
        /// </summary>
        public UIButton EvolveButton { get { return m_EvolveButton; } }

        public string ColorRampProfile
        {
            get { return m_ColorRampProfile; }
            set { m_ColorRampProfile = value; }
        }
        //================================================================================
        // Initialization
        //--------------------------------------------------------------------------------
        void Awake()
        {
            // Handlers are added here and removed in OnDestroy; every button starts disabled until
            // TurnOn enables the open button.
            m_OpenPopupButton.ButtonFiredResponse += OnOpenButtonFired;
            m_CloseButton.ButtonFiredResponse += OnCloseButtonFired;
            m_EvolveButton.ButtonFiredResponse += OnEvolveButtonFired;
            m_OpenPopupButton.m_IsEnabled = false;
            m_CloseButton.m_IsEnabled = false;
            m_EvolveButton.m_IsEnabled = false;
            m_TouchBlocker.m_IsEnabled = false;
            // The arrow and the popup both start hidden.
            m_ArrowAnchor.SetActive(false);
            m_PopupAnchor.SetActive(false);
        }

        private void OnDestroy()
        {
            m_OpenPopupButton.ButtonFiredResponse -= OnOpenButtonFired;
            m_CloseButton.ButtonFiredResponse -= OnCloseButtonFired;
            m_EvolveButton.ButtonFiredResponse -= OnEvolveButtonFired;
            m_OpenPopupButton.m_IsEnabled = false;
            m_CloseButton.m_IsEnabled = false;
            m_EvolveButton.m_IsEnabled = false;
            m_TouchBlocker.m_IsEnabled = false;
        }
        //================================================================================
        // Popup Control
        //--------------------------------------------------------------------------------
        public void TurnOn(int level)
        {
            // Only the open button is enabled here; close, evolve and the touch blocker wait until
            // the popup opens.
            m_OpenPopupButton.m_IsEnabled = true;
            m_ArrowAnchor.SetActive(true);
            ApplyLevel(level);
            SetMultiplierTexts(level);
            SetLevelInfoVisuals();
        }

        public void TurnOn(int level, Vector3 upgradeArrowPosition)
        {
            TurnOn(level);
            if (m_UpgradeArrowAnchor != null)
            {
                // Only x and y are taken from the argument; for example, (2, 3, 9) with an anchor
                // at z 5 moves it to (2, 3, 5).
                upgradeArrowPosition.z = m_UpgradeArrowAnchor.transform.position.z;
                m_UpgradeArrowAnchor.transform.position = upgradeArrowPosition;
            }
        }

        public void TurnOff()
        {
            // Returns buttons and anchors to their Awake state; it does not stop the looping sound
            // or a running animation.
            m_ArrowAnchor.SetActive(false);
            m_PopupAnchor.SetActive(false);
            m_OpenPopupButton.m_IsEnabled = false;
            m_CloseButton.m_IsEnabled = false;
            m_EvolveButton.m_IsEnabled = false;
            m_TouchBlocker.m_IsEnabled = false;
        }

        public void SetOpenPopupButtonEnabled(bool enable)
        {
            m_OpenPopupButton.m_IsEnabled = enable;
        }

        public void ShowUI(bool show)
        {

            if (show)
            {
                // Each singleton is checked first, so a missing nav bar owner or MoreApps manager
                // is simply skipped.
                if(!PersistentObjectManager.IsInstanceNull)
                {
                    PersistentObjectManager.Instance.PersistentNavBarUI.Show();
                }
                m_UIPanels.ForEach((UIPanel panel) => 
                {
                    panel.Show(true);
                });
                // The scroll collider follows the visibility of the surrounding UI and is off
                // while the popup hides it.
                m_ScrollTouchCollider.enabled = true;
                if(!MoreApps.MoreAppsManager.IsInstanceNull)
                {
                    MoreApps.MoreAppsManager.Instance.ShowMoreAppsButton("MainMenu", "Prefabs/MoreApps/MoreAppsButtonMainMenu");
                }
            }
            else
            {
                if(!PersistentObjectManager.IsInstanceNull)
                {
                    PersistentObjectManager.Instance.PersistentNavBarUI.Hide();
                }
                m_UIPanels.ForEach((UIPanel panel) =>
                {
                    panel.Hide();
                });
                m_ScrollTouchCollider.enabled = false;
                if (!MoreApps.MoreAppsManager.IsInstanceNull)
                {
                    MoreApps.MoreAppsManager.Instance.HideMoreAppsButton();
                }
            }
        }
        //================================================================================
        // Event Handling
        //--------------------------------------------------------------------------------
        private void OnOpenButtonFired()
        {
            // The first-time check runs before the popup opens, so the highlight is already on the
            // evolve button when it appears.
            CheckForFTUX();
            // Close, evolve and the touch blocker come on, and both navigation arrows are disabled
            // and have CancelButton called.
            SetEvolveButtonsActive(true);
            SetNavigateArrowsActive(false);
            m_NavigateLeft.CancelButton();
            m_NavigateRight.CancelButton();

            // The popup object is activated before the open sequence plays.
            m_PopupAnchor.SetActive(true);
            m_PopupAnimator.OpenPopup();
            m_ColorRampInitializer.SetProfile(m_ColorRampProfile, false);

            //================================================================================
            // Show / Hide Elements Based on Popup Animations
            //--------------------------------------------------------------------------------
            ShowUI(false);

            // Plays the start clip, then the loop clip, then the end clip under the shared key;
            // close or evolve stops it.
            AudioManager.Instance.PlayLoopingSFX(
                EVOLVE_POPUP_LOOPING_SFX_KEY,
                m_PopupOpenStartSFX,
                m_PopupOpenLoopSFX,
                m_PopupOpenEndSFX);
        }

        private void OnCloseButtonFired()
        {
            // Input is cut at once, so the popup buttons stay off while the close sequence plays.
            SetEvolveButtonsActive(false);
            SetNavigateArrowsActive(false);
            m_NavigateLeft.CancelButton();
            m_NavigateRight.CancelButton();

            //================================================================================
            // Show / Hide Elements Based on Popup Animations
            //--------------------------------------------------------------------------------
            m_PopupAnimator.ClosePopup(OnPopupClosed);
            ShowUI(true);


            AudioManager.Instance.StopLoopingSFX(EVOLVE_POPUP_LOOPING_SFX_KEY);
        }

        private void OnEvolveButtonFired()
        {
            // The popup stays active and no close sequence is played here; only input, navigation
            // and the sound change.
            SetEvolveButtonsActive(false);
            SetNavigateArrowsActive(true);

            AudioManager.Instance.StopLoopingSFX(EVOLVE_POPUP_LOOPING_SFX_KEY);
        }

        private void OnPopupClosed()
        {
            // Runs only when the close sequence reports completion, and re-enables navigation
            // while it hides the popup.
            SetEvolveButtonsActive(false);
            SetNavigateArrowsActive(true);
            m_NavigateLeft.CancelButton();
            m_NavigateRight.CancelButton();

            //================================================================================
            // Show / Hide Elements Based on Popup Animations
            //--------------------------------------------------------------------------------
            m_PopupAnchor.SetActive(false);
        }
        //================================================================================
        // Data Management
        //--------------------------------------------------------------------------------
        private void ApplyLevel(int nextLevel)
        {
            foreach (AlriLix levelSprite in m_LevelSprites)
            {
                // The shared material and color are saved before SwitchSprite and restored
                // afterwards, so whatever SwitchSprite sets for them is undone.
                Material material = levelSprite.MeshRenderer.sharedMaterial;
                Color color = levelSprite.color;

                levelSprite.SwitchSprite(string.Format(LEVEL_SPRITE_NAME, nextLevel));

                levelSprite.MeshRenderer.sharedMaterial = material;
                levelSprite.color = color;
            }
        }

        private void SetMultiplierTexts(int nextLevel)
        {
            Score.ScoreConfig scoreConfig = Singleton<BCommon.ConfigLoader>.Instance.ScoreConfig;

            // The argument is shifted down one step for both lookups; for example, 3 gives next
            // index 2 and current index 1, while 1 or 0 gives 0 for both.
            nextLevel = Mathf.Max(0, nextLevel - 1);
            int curLevel = Mathf.Max(0, nextLevel - 1);

            int curScoreMultiplier = scoreConfig.GetCharacterScoreMultiplier(curLevel);
            int curSCMultiplier = scoreConfig.GetCharacterSoftCurrencyMultiplier(curLevel);

            int nextScoreMultiplier = scoreConfig.GetCharacterScoreMultiplier(nextLevel);
            int nextSCMultiplier = scoreConfig.GetCharacterSoftCurrencyMultiplier(nextLevel);

            // Each value is shown with an "x" prefix, so 2 becomes "x2".
            m_CurrentScoreMultiplierText.UpdateText(string.Format("x{0}", curScoreMultiplier));
            m_CurrentSoftCurrencyMultiplierText.UpdateText(string.Format("x{0}", curSCMultiplier));

            m_NextScoreMultiplierText.UpdateText(string.Format("x{0}", nextScoreMultiplier));
            m_NextScoreMultiplierTextOutline.UpdateText(string.Format("x{0}", nextScoreMultiplier));

            m_NextSoftCurrencyMultiplierText.UpdateText(string.Format("x{0}", nextSCMultiplier));
            m_NextSoftCurrencyMultiplierTextOutline.UpdateText(string.Format("x{0}", nextSCMultiplier));

            // Scalers run after every text is set, because they size themselves from the current
            // text lengths.
            if (m_TextScalers != null)
            {
                for (int i = 0; i < m_TextScalers.Length; ++i)
                {
                    m_TextScalers[i].UpdateScale();
                }
            }
        }

        private void CheckForFTUX()
        {
            FTUX.FTUXManager ftuxManager = FTUX.FTUXManager.Instance;
            // The highlight is only considered before the first evolve and after the upgrade
            // missions are done.
            if (!ftuxManager.HasEvolvedCharacter && ftuxManager.UpgradeMissionsCompleted)
            {
                Configs.PlayerCarsDataManager playerCarsDataManager = Configs.PlayerCarsDataManager.Instance;
                Currencies.HardCurrency.eHardCurrencyPurchaseType currencyPurchaseType = Currencies.HardCurrency.eHardCurrencyPurchaseType.EVOLVE;

                // Affordability is checked for the starting character from FTUXManager, not for
                // the character shown in the popup.
                if (playerCarsDataManager.HasRequiredHardCurrency(ftuxManager.StartingCharacter, currencyPurchaseType))
                {
                    // Existing highlights are cleared so only the evolve button stays highlighted.
                    BCommon.ServiceLocator.Highlighter.ClearHighlights();
                    BCommon.ServiceLocator.Highlighter.Highlight(m_EvolveButton.transform);
                }
            }
        }
        //================================================================================
        // Misc
        //--------------------------------------------------------------------------------
        private void SetEvolveButtonsActive(bool flag)
        {
            // Close, evolve and the touch blocker are always enabled and disabled together.
            m_CloseButton.m_IsEnabled = flag;
            m_EvolveButton.m_IsEnabled = flag;
            m_TouchBlocker.m_IsEnabled = flag;
        }

        private void SetNavigateArrowsActive(bool flag)
        {
            m_NavigateLeft.SetEnabled(flag);
            m_NavigateRight.SetEnabled(flag);
        }

        /// <summary>
        /// The ContextMenu attribute lets this method run from the Inspector as well.
        /// </summary>
        [ContextMenu("Set Level Visuals")]
        private void SetLevelInfoVisuals()
        {
            for (int i = 0; i < m_LevelInfoSprites.Count; i++)
            {
                // Renderer.material gives each renderer its own material instance, unlike the
                // sharedMaterial that ApplyLevel works with.
                m_LevelInfoSprites[i].material.SetFloat(MULTIPLY_PROPERTY, LEVEL_INFO_MULTIPLIER_VALUE);
            }
        }
    }
}
