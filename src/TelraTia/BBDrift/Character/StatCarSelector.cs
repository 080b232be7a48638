/*
 * Sets up the action area of the character select screen for the selected character. Awake gathers
 * the StoreCharacterButton components under the purchase-button parent and shows BUMBLEBEE.
 * UpdateVisual then sets the play button, price text, currency icon, store buttons and
 * LockedPopup. It goes by whether PlayerCarsDataManager reports the character unlocked and by what
 * CharacterPurchasingDataManager says it costs.
 */
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Currencies;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace TelraTia.BBDrift.Character {
    public class StatCarSelector : Subject {
        private const string HARD_CURRENCY_SPRITE_NAME = "Icon_Gem";
        private const string SOFT_CURRENCY_SPRITE_NAME = "Coin";
        private const string FUEL_SPRITE_NAME = "Energon";

        [SerializeField] private AlriLix m_CharacterName = default;
        [SerializeField] private Transform m_CharactersPurchaseButtonParent = default;
        [SerializeField] private Transform m_PlayButtonParent = default;
        [SerializeField] private BoundedText m_ActionButtonText = default;
        [SerializeField] private TextMeshPro m_PurchaseCharacterText = default;
        [SerializeField] private AlriLix m_IconHolder = default;
        [SerializeField] private AlriLix m_CurrencyIcon = default;

        [Space] [SerializeField] private LockedPopup m_LockedPopup = default;

        private List<StoreCharacterButton> m_CharactersPurchaseButtons = default;

        private void Awake() {
            m_CharactersPurchaseButtons = new List<StoreCharacterButton>();
            // Iterating a Transform visits only its direct children, and children without a
            // StoreCharacterButton are skipped.
            foreach (Transform child in m_CharactersPurchaseButtonParent.transform) {
                StoreCharacterButton storeCharacterButtons = child.GetComponent<StoreCharacterButton>();
                if (storeCharacterButtons != null) {
                    m_CharactersPurchaseButtons.Add(storeCharacterButtons);
                }
            }
            UpdateVisual(CarUtilities.eCars.BUMBLEBEE);
        }

        public void UpdateVisual(CarUtilities.eCars currentCharacter) {
            PlayerCarsDataManager playerCarsDataManager = SingletonComponent<PlayerCarsDataManager>.Instance;
            bool unlocked = playerCarsDataManager.HasUnlockedCharacter(currentCharacter);

            m_PlayButtonParent.gameObject.SetActive(unlocked);
            m_ActionButtonText.gameObject.SetActive(unlocked);
            m_PurchaseCharacterText.gameObject.SetActive(!unlocked);

            // The popup is filled even for unlocked characters and is then hidden by Show(false).
            m_LockedPopup.SetCharacter(currentCharacter);
            m_LockedPopup.Show(!unlocked);

            if (unlocked) {
                // Unlocked characters get the localized TITLE_PLAY label and the fuel icon, and
                // every store button is hidden.
                m_ActionButtonText.UpdateText(LocalizationManager.Instance.GetLocalizedString("TITLE_PLAY"));
                m_CurrencyIcon.SwitchSprite(FUEL_SPRITE_NAME);
                for (int i = 0; i != m_CharactersPurchaseButtons.Count; ++i) {
                    m_CharactersPurchaseButtons[i].gameObject.SetActive(false);
                }
            } else {
                Type currency;
                // The price lookup reports the currency type through the out parameter. A null
                // type sends control to the branch that hands the character to the store buttons
                // instead of showing a price.
                int characterPrice = Singleton<CharacterPurchasingDataManager>.Instance.GetPurchasingPriceForCharacter(currentCharacter, out currency);
                if (currency != null) {
                    m_PurchaseCharacterText.text = characterPrice.ToString();
                    // Only HardCurrency and SoftCurrency change the icon; any other type leaves
                    // the previous sprite showing.
                    if (currency == typeof(HardCurrency)) {
                        m_CurrencyIcon.SwitchSprite(HARD_CURRENCY_SPRITE_NAME);
                    }
                    if (currency == typeof(SoftCurrency)) {
                        m_CurrencyIcon.SwitchSprite(SOFT_CURRENCY_SPRITE_NAME);
                    }
                    for (int i = 0; i != m_CharactersPurchaseButtons.Count; ++i) {
                        m_CharactersPurchaseButtons[i].gameObject.SetActive(false);
                    }
                } else {
                    for (int i = 0; i != m_CharactersPurchaseButtons.Count; ++i) {
                        // These buttons are given the character but not activated here, so they
                        // keep whatever active state they had.
                        m_CharactersPurchaseButtons[i].SetCurrentCharacter(currentCharacter);
                    }
                    m_PlayButtonParent.gameObject.SetActive(false);
                }
            }
        }
    }
}
