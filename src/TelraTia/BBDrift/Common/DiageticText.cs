using TMPro;
using UnityEngine;

namespace TelraTia.BBDrift.Common
{
    /// <summary>
    /// A localized text placed in the game world; it shows the text of its key each frame it is active.
    /// </summary>
    public class DiageticText : MonoBehaviour
    {
        [SerializeField]
        protected string m_LocalizedKey;

        [SerializeField]
        protected TMP_Text m_Text;

        protected virtual void Awake()
        {
            if (m_Text == null)
            {
                m_Text = GetComponentInChildren<TMP_Text>(true);
            }
        }

        protected virtual void Update()
        {
            UpdateVisualValues();
        }

        /// <summary>
        /// Shows the localized text of the current key.
        /// </summary>
        protected virtual void UpdateVisualValues()
        {
            m_Text.text = LocalizationManager.Instance.GetLocalizedString(m_LocalizedKey);
        }
    }
}
