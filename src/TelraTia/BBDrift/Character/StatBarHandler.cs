/*
 * Drives one stat row's upgrade control for a character by choosing between the locked,
 * purchasable and maxed visuals, showing the next upgrade price and handling the upgrade button. A
 * press passes enable, unlock and max checks. It then upgrades directly, or, if the upgrade can't
 * be bought now, plays a warning sound and opens a soft-currency upsell that may call UpgradeStat.
 * After an upgrade the button and StatRow refresh and OnUpgradePurchased is raised. The data
 * manager is fetched in OnEnable, so calls that query it need the component to have been enabled
 * once.
 */
using System;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Currencies;
using TMPro;
using UnityEngine;

namespace TelraTia.BBDrift.Character {
    public class StatBarHandler : MonoBehaviour {
        private const string LOCKED_STATE_KEY = "LockedState";
        private const string PURCHASABLE_STATE_KEY = "PurchasableState";
        private const string MAXED_STATE_KEY = "MaxedState";

        private const float ANIMATION_OFFSET_AT_TIME = 0.32f;
        private const float ANIMATION_OFFSET_SPEED = 0.1f;
        private const float UPDATE_BUTTON_STATE_DELAY = 0.7f;

        [SerializeField] private StatRow m_StatRow = default;
        [SerializeField] private UIButton m_UpgradeButton = default;
        [SerializeField] private GameObject m_LockedState = default;
        [SerializeField] private GameObject m_MaxedState = default;
        [SerializeField] private GameObject m_PurchasableState = default;
        [SerializeField] private GameObject m_PurchasableStateHighlight = default;
        [SerializeField] private TextMeshPro m_PurchasableStateCost = default;
        [SerializeField] private Transform m_UpgradeSequenceAnchor = default;

        /// <summary>
        /// Returns the purchasable-state object rather than the UIButton, so callers get the visual
        /// that is active only while an upgrade can be bought.
        /// </summary>
        public GameObject UpgradeButton => m_PurchasableState;
        public Action OnUpgradePurchased {
            get => m_OnUpgradePurchased;
            set => m_OnUpgradePurchased = value;
        }
        /// <summary>
        /// Level shown in the row within the current evolution: 0 while locked, the full
        /// LevelCountPerEvolution once the stat is maxed in this evolution, otherwise (level + 1)
        /// modulo that count. With 5 levels per evolution, a stat level of 2 gives 3 and a level of
        /// 4 gives 0.
        /// </summary>
        public int StatLevel {
            get {
                if (!m_PlayerCarsDataManager.HasUnlockedCharacter(m_Character)) {
                    return 0;
                }
                if (m_PlayerCarsDataManager.HasMaxedStatInEvolution(m_Character, m_StatRow.StatType)) {
                    return m_PlayerCarsDataManager.Config.LevelCountPerEvolution;
                }
                int currentStatLevel = m_PlayerCarsDataManager.StatLevel(m_Character, m_StatRow.StatType);
                int maxLevelPerEvolution = m_PlayerCarsDataManager.Config.LevelCountPerEvolution;
                return (currentStatLevel + 1) % maxLevelPerEvolution;
            }
        }

        private Action m_OnUpgradePurchased = default;
        private CarUtilities.eCars m_Character = default;
        private PlayerCarsDataManager m_PlayerCarsDataManager = default;
        private bool m_IsUpgradeEnabled = true;

        /// <summary>
        /// The singleton is fetched lazily, and the handler is added here and removed in OnDisable,
        /// so enable and disable cycles keep a single subscription.
        /// </summary>
        private void OnEnable() {
            if (m_PlayerCarsDataManager == null) {
                m_PlayerCarsDataManager = SingletonComponent<PlayerCarsDataManager>.Instance;
            }

            if (m_UpgradeButton != null) {
                m_UpgradeButton.ButtonFiredResponse += OnUpgradePressed;
            }
        }

        private void OnDisable() {
            if (m_UpgradeButton != null) {
                m_UpgradeButton.ButtonFiredResponse -= OnUpgradePressed;
            }
        }

        public void CancelTouches() {
            m_UpgradeButton.CancelButton();
        }

        public void SetCharacter(CarUtilities.eCars character) {
            m_Character = character;
            UpdateButtonState();
            m_StatRow.SetCurrentLevel(StatLevel, m_Character);
        }

        public void UpdateStatBarVisualState() {
            UpdateButtonState();
        }

        public void ResetStatBarVisualState() {
            UpdateButtonState();
            // Only the row is forced to level 0; the button still reflects the real unlock and max
            // state.
            m_StatRow.SetCurrentLevel(0, m_Character);
        }

        /// <summary>
        /// While false, OnUpgradePressed ignores presses.
        /// </summary>
        public void SetIsUpgradeEnabled(bool enabled) {
            m_IsUpgradeEnabled = enabled;
        }

        private void OnUpgradePressed() {
            if (!m_IsUpgradeEnabled) {
                return;
            }

            if (!m_PlayerCarsDataManager.HasUnlockedCharacter(m_Character)) {
                return;
            }

            if (m_PlayerCarsDataManager.HasMaxedStatInEvolution(m_Character, m_StatRow.StatType)
                    || m_PlayerCarsDataManager.HasMaxedCharacter(m_Character)) {
                // When this evolution's stat or the whole character is already maxed, the row's
                // VFX offset is reset and nothing is spent.
                m_StatRow.VFXOffsetFromNotch = 0f;
                return;
            }

            bool canUpgradeStat = m_PlayerCarsDataManager.CanUpgradeStat(m_Character, m_StatRow.StatType);
            if (canUpgradeStat) {
                UpgradeStat();
            } else {
                int softCurrencyCost = m_PlayerCarsDataManager.NextUpgradePrice(m_Character, m_StatRow.StatType);
                SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI.UIAudioController.Play(UIAudioController.eAudioClipType.STORE_NOT_ENOUGH);
                // UpgradeStat is passed as the continuation, so the upgrade and its visuals run
                // only if the upsell calls it back.
                Singleton<UpsellController>.Instance.ShowNotEnoughSoftCurrencyUpsell(softCurrencyCost, UpgradeStat);
            }
        }

        /// <summary>
        /// Exactly one of the locked, purchasable and maxed objects ends active, and the highlight
        /// follows the purchasable one. The per-evolution max is checked before the whole-character
        /// max, so a stat maxed in its evolution shows as maxed even when other upgrades remain.
        /// </summary>
        private void UpdateButtonState() {
            if (!m_PlayerCarsDataManager.HasUnlockedCharacter(m_Character)) { // Locked
                m_LockedState.SetActive(true);
                m_PurchasableState.SetActive(false);
                m_PurchasableStateHighlight.SetActive(false);
                m_MaxedState.SetActive(false);
            } else if (m_PlayerCarsDataManager.HasMaxedStatInEvolution(m_Character, m_StatRow.StatType)) {
                m_LockedState.SetActive(false);
                m_PurchasableState.SetActive(false);
                m_PurchasableStateHighlight.SetActive(false);
                m_MaxedState.SetActive(true);
            } else if (!m_PlayerCarsDataManager.HasMaxedCharacter(m_Character)) { // Purchasable
                // The cost text is refreshed only in this branch; the other states leave the last
                // price in the hidden label.
                int price = m_PlayerCarsDataManager.NextUpgradePrice(m_Character, m_StatRow.StatType);
                m_PurchasableStateCost.text = CurrencyFormatter.FormatAmount(price);

                m_LockedState.SetActive(false);
                m_PurchasableState.SetActive(true);
                m_PurchasableStateHighlight.SetActive(true);
                m_MaxedState.SetActive(false);
            } else { // Maxed
                m_LockedState.SetActive(false);
                m_PurchasableState.SetActive(false);
                m_PurchasableStateHighlight.SetActive(false);
                m_MaxedState.SetActive(true);
            }
        }

        private void UpgradeStat() {
            m_PlayerCarsDataManager.UpgradeStat(m_Character, m_StatRow.StatType, true);
            PlayUpgradeVFX();
        }

        private void PlayUpgradeVFX() {
            PlayButtonAnimation();
        }

        private void PlayButtonAnimation() {
            // The button is refreshed before the row and the callback, so listeners of
            // OnUpgradePurchased see the post-upgrade visuals.
            UpdateButtonState();

            m_StatRow.SetCurrentLevel(StatLevel, m_Character);

            if (m_OnUpgradePurchased != null) {
                m_OnUpgradePurchased.Invoke();
            }
        }
    }
}
