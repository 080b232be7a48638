using UnityEngine;
using UnityEngine.Serialization;

namespace TelraTia.BBDrift.Utilities.ScrollerUtilities
{
    /// <summary>
    /// Scales a child object basedn on it's position to the center point.
    /// </summary>
    public class ScrollItemTransform : ScrollItemUpdate
    {
        #region Transform Properties

        /// <summary>
        /// Unfocused scale.
        /// </summary>
        [Header("Transform Properties")]
        [SerializeField]
        private Vector3 m_UnfocusedScale;

        /// <summary>
        /// Amount to increment z by.
        /// </summary>
        [SerializeField]
        private float m_UnFocusedDepth;

        /// <summary>
        /// Scale of item when at the center point.
        /// </summary>
        private Vector3 m_StartScale; 

        /// <summary>
        /// Starting position relative to the parent.
        /// </summary>
        private Vector3 m_StartPosition; // Starting local position

        /// <summary>
        /// The amount to decrement based on distance on Y axis.
        /// </summary>
        [SerializeField]
        [FormerlySerializedAs("m_UnfocusedVerticalOffset")]
        private float m_UnfocusedOffset = -75f;
        #endregion

        /// <summary>
        /// Awake this instance.
        /// </summary>
        protected override void Awake()
        {
            // Scale and position are captured once here as the focused baseline. Every frame
            // recomputes from them, overwriting outside changes to scale or local position.
            base.Awake();

            m_StartScale = transform.localScale;
            m_StartPosition = transform.localPosition;
        }

        /// <summary>
        /// Updates the scroll item.
        /// </summary>
        protected override void UpdateScrollItem()
        {
            float percentage = GetScrollFocusRatio();

            // If m_UnfocusedScale is left at zero, the item shrinks to nothing at ratio 1.
            Vector3 scaleTo = Vector3.Lerp( m_StartScale, m_UnfocusedScale, percentage );

            transform.localScale = scaleTo;

            Vector3 newPos = transform.localPosition;
            // The offset is perpendicular to the scroll axis. Example: offset -75 at ratio 0.5
            // moves a horizontal item 37.5 down from its start.
            if(m_Direction == eDirection.HORIZONTAL)
            {
                newPos = m_StartPosition + (Vector3.up * m_UnfocusedOffset * percentage);
            }
            
            if( m_Direction == eDirection.VERTICAL )
            {
                newPos = m_StartPosition + (Vector3.right * m_UnfocusedOffset * percentage);
            }

            // Depth is always applied, whichever direction is set.
            newPos.z = m_StartPosition.z + (m_UnFocusedDepth * percentage);

            transform.localPosition = newPos;
        }
    }
}
