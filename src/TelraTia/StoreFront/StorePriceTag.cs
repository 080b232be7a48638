using TMPro;
using UnityEngine;

namespace TelraTia.StoreFront
{
    /// <summary>
    /// The price label of a store buy button.
    /// </summary>
    public class StorePriceTag : MonoBehaviour
    {
        [SerializeField]
        private TextMeshPro m_Text;

        public void SetText(string price)
        {
            m_Text.text = price;
        }

        public void SetTextColor(Color color)
        {
            m_Text.color = color;
        }
    }
}
