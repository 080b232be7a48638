/*
 * Shows a locked character's grayscale level badge, localized bio, weapon and armour levels and 3D
 * preview, and animates the panel closed when a purchase starts. SetCharacter fills every view
 * from PlayerCarsDataManager. Show and StartPurchaseAnimation drive visibility through
 * m_IsShowing. The close animation ends in OnPopupClosed, which runs the stored callback and then
 * deactivates the object.
 */
using TelraTia.BBDrift.Configs;
using TMPro;
using UnityEngine;
using UnityEngine.Purchasing;

namespace TelraTia.BBDrift.Character {
    public class LockedPopup : MonoBehaviour {
        private const string LEVEL_SPRITE_NAME = "FlatLV{0}_Grayscale";
        private const string BIO_KEY_FORMAT = "AUTOBOT_BIO_{0}";

        [SerializeField] private AlriLix m_LevelSprite;
        [SerializeField] private LocalizedText m_BioText = default;
        [SerializeField] private TextMeshPro m_BlasterLevelText = default;
        [SerializeField] private TextMeshPro m_ArmourLevelText = default;

        [Space] [SerializeField] private EvolvePopupAnimator m_PopupAnimator = default;

        [Space] [SerializeField] private CharacterPreview m_CharacterPreview = default;

        private CarUtilities.eCars m_Character = default;
        private CarStatsConfiguration.CarStatConfigData m_CarConfigData;
        private System.Action m_OnAnimationDone = default;
        /// <summary>
        /// Starts true, so Show(true) before any Show(false) does nothing; only a change of state
        /// reaches OpenPopup or SetActive(false).
        /// </summary>
        private bool m_IsShowing = true;

        public void SetCharacter(CarUtilities.eCars character) {
            m_Character = character;
            // Cached here because UpdateLevelVisuals reads it, so it must be set before the update
            // calls below.
            m_CarConfigData = SingletonComponent<PlayerCarsDataManager>.Instance.GetCarData(m_Character);
            UpdateLevelVisuals();
            UpdateBio();
            UpdateStats();
            UpdateCharacterPreview();
        }

        public void Show(bool show) {
            if (show != m_IsShowing) {
                m_IsShowing = show;
                if (show) {
                    OpenPopup();
                } else {
                    gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Ignored while hidden, so onDone is stored only when a close animation actually starts.
        /// </summary>
        public void StartPurchaseAnimation(System.Action onDone = null) {
            if (m_IsShowing) {
                m_OnAnimationDone = onDone;
                ClosePopup();
                m_IsShowing = false;
            }
        }

        public void ReturnCharacterPreview() {
            m_CharacterPreview.ReturnCharacterPreview();
        }

        private void UpdateLevelVisuals() {
            // For example, a StartLevel of 3 selects the sprite FlatLV3_Grayscale.
            int level = m_CarConfigData.StartLevel;
            if (m_LevelSprite != null) {
                m_LevelSprite.SwitchSprite(string.Format(LEVEL_SPRITE_NAME, level));
            }
        }

        private void UpdateBio() {
            string character = m_Character.ToString();
            // The enum name forms the key, so BUMBLEBEE looks up AUTOBOT_BIO_BUMBLEBEE.
            m_BioText.SetKey(string.Format(BIO_KEY_FORMAT, character));
        }

        private void UpdateStats() {
            PlayerCarsDataManager dataManager = SingletonComponent<PlayerCarsDataManager>.Instance;
            PlayerCarsDataManager.CarStats carstats = dataManager.GetCarStats(m_Character);
            m_BlasterLevelText.SetText(carstats.WeaponData.Level.ToString());
            m_ArmourLevelText.SetText(carstats.HealthData.Level.ToString());
        }

        private void UpdateCharacterPreview() {
            m_CharacterPreview.SetCharacter(m_Character);
        }

        private void OpenPopup() {
            gameObject.SetActive(true);
            m_PopupAnimator.OpenPopup(null);
        }

        private void ClosePopup() {
            // The object is activated first so the animator can play even if Show(false) had
            // deactivated it.
            gameObject.SetActive(true);
            m_PopupAnimator.ClosePopup(OnPopupClosed);
        }

        private void OnPopupClosed() {
            if (m_OnAnimationDone != null) {
                // The field is cleared before invoking, so a callback that starts another purchase
                // animation keeps its new onDone instead of having it wiped.
                System.Action callback = m_OnAnimationDone;
                m_OnAnimationDone = null;
                callback.Invoke();
            }
            // Runs after the callback whether or not one was stored.
            gameObject.SetActive(false);
        }
    }
}
