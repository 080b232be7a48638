/*
 * Moves a set of scrolling items each frame while scrolling is switched on. For every item active
 * in the hierarchy, the base speed is scaled per axis by that item's modifier and by the frame
 * time. The result is handed to the item's UpdateScrolling.
 */
using System.Collections.Generic;
using UnityEngine;
namespace TelraTia.BBDrift.Scrolling
{
    public class ScrollController : MonoBehaviour
    {
        [SerializeField]
        [Tooltip("Units per Seconds")]
        public Vector2 m_ScrollSpeed;

        protected Vector2 m_ScrollUnits;

        [SerializeField]
        protected List<ScrollingItem> m_ScrollingItems = new List<ScrollingItem>();

        protected bool m_IsScrolling = true;
        public bool IsScrolling { get { return m_IsScrolling; } set { m_IsScrolling = value; } }


        private void Update()
        {
            if (m_IsScrolling)
            {
                foreach (ScrollingItem scollingItem in m_ScrollingItems)
                {
                    if (scollingItem.gameObject.activeInHierarchy)
                    {
                        // Example: speed (4, 0), modifier (0.5, 1) and a 0.02 second frame give
                        // (0.04, 0). The field is overwritten for each item, so it keeps only the
                        // last item's value.
                        m_ScrollUnits = new Vector2(m_ScrollSpeed.x * scollingItem.ScrollSpeedModifier.x, m_ScrollSpeed.y * scollingItem.ScrollSpeedModifier.y) * Time.deltaTime;
                        scollingItem.UpdateScrolling(m_ScrollUnits);
                    }
                }
            }
        }
    }
}
