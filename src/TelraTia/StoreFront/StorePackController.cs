using UnityEngine;

namespace TelraTia.StoreFront
{
    /// <summary>
    /// Names the store pack a buy button sells: a pack is sold as the product of the same id.
    /// </summary>
    public class StorePackController : MonoBehaviour
    {
        [SerializeField]
        private string m_PackName;

        public string PackName
        {
            set { m_PackName = value; }
        }

        public string ProductID
        {
            get { return m_PackName; }
        }
    }
}
