/*
 * Store button for the double coins pack, which stays visible after purchase in an owned state.
 * Start fills the descriptions from localized templates with the soft currency name, and
 * InitializePack sets the title. ToggleButtonVisibility checks ownership by the game object's
 * name. When the pack is owned, it shows the active tag and short description and disables buying.
 */
using TelraTia;
using TelraTia.UnityIAP;
using UnityEngine;
namespace TelraTia.BBDrift
{
    public class StoreDoubleCoinsButton : BaseStorePackButton
    {
        [SerializeField] private ScrollItemController m_ScrollItemController;
        [SerializeField] private ScrollData m_ScrollData;

        [SerializeField] private BoundedText m_Description1;
        [SerializeField] private BoundedText m_Description2;
        [SerializeField] private BoundedText m_Description2_Short;
        [SerializeField] private GameObject m_ActiveTag;
        protected override void Start()
        {
            base.Start();

            // Each template gets the localized currency name as its {0} argument; the long and
            // short second descriptions share one template.
            m_Description1.UpdateText(string.Format(LocalizationManager.Instance.GetLocalizedString("DOUBLE_COIN_PACK_TEXT_01"), LocalizationManager.Instance.GetLocalizedString("CURRENCY_SC")));
            m_Description2.UpdateText(string.Format(LocalizationManager.Instance.GetLocalizedString("DOUBLE_COIN_PACK_TEXT_02"), LocalizationManager.Instance.GetLocalizedString("CURRENCY_SC")));
            m_Description2_Short.UpdateText(string.Format(LocalizationManager.Instance.GetLocalizedString("DOUBLE_COIN_PACK_TEXT_02"), LocalizationManager.Instance.GetLocalizedString("CURRENCY_SC")));
        }
        protected override void InitializePack()
        {
            base.InitializePack();
            if (m_Title != null) m_Title.UpdateText(LocalizationManager.Instance.GetLocalizedString("DOUBLE_COIN_PACK_NAME"));
        }


        protected override void ToggleButtonVisibility(bool isEnabled)
        {
            // Ownership is looked up by this object's name, so renaming the object changes which
            // product is checked.
            bool isActive = StoreUtility.IsProductPurchased(this.gameObject.name);

            m_ActiveTag.SetActive(isActive);
            m_Button.gameObject.SetActive(!isActive);

            m_Description2.gameObject.SetActive(!isActive);
            m_Description2_Short.gameObject.SetActive(isActive);


            // An owned pack overrides the caller's flag: the button is disabled and the price is
            // shown gray.
            if (isActive)
            {
                isEnabled = false; // prevents pack purchasing if this is already owned
                m_PriceTagText.SetTextColor(Color.gray); // prevent price text from showing up white
            }
            else
            {
                m_PriceTagText.SetTextColor(Color.white);
            }

            // The checkmark shows whenever buying is disabled, whether because the pack is owned
            // or because the caller disabled it.
            if (m_Button != null) m_Button.SetEnabled(isEnabled);
            if (m_Checkmark != null) m_Checkmark.SetActive(!isEnabled);
        }
    }
}
