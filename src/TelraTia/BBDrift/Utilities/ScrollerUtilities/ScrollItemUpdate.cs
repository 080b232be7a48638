using UnityEngine;

namespace TelraTia.BBDrift.Utilities.ScrollerUtilities
{
    /// <summary>
    /// Base class for Scroller item updates that need to respond based on distance to the center.
    /// </summary>
    public abstract class ScrollItemUpdate : MonoBehaviour
    {
        #region Update Properties

        /// <summary>
        /// Center point where this object should respond the most.
        /// </summary>
        [Header("Update Properties")]
        [Tooltip("Will use (0, 0) if left empty.")]
        [SerializeField]
        protected Transform m_CenterPoint;

        /// <summary>
        /// The distance from the center of the screen where we start to see a focus response..
        /// .0 is at the center and 1 is the edge.
        /// For example 0.5 means we will start gaining focus from the center to halfway to the edge.
        /// </summary>
        [SerializeField]
        protected float m_FocusDistance;

        /// <summary>
        /// The scrolling direction.
        /// </summary>
        [SerializeField]
        protected eDirection m_Direction = eDirection.HORIZONTAL;

        /// <summary>
        /// On awake this is where we decide our position.
        /// </summary>
        protected Vector3 m_RelativePosition;

        // Get's the scroll direction.
        public enum eDirection { HORIZONTAL, VERTICAL };
        #endregion

        /// <summary>
        /// Abstraction of how the item should fade.
        /// </summary>
        protected abstract void UpdateScrollItem();

        /// <summary>
        /// Awake this instance.
        /// </summary>
        protected virtual void Awake()
        {
            // The center is sampled once at Awake. Later movement of the center transform is not
            // followed.
            m_RelativePosition = ( m_CenterPoint != null ) ? m_CenterPoint.position : Vector3.zero;
        }
        
        /// <summary>
        /// Update is called once on a frame.
        /// </summary>
        protected virtual void Update()
        {
            // Every subclass recomputes each frame, even when nothing has scrolled.
            UpdateScrollItem();
        }

        /// <summary>
        /// Calculates the scroll focus on the vendor.
        /// This returns a value from 0 (at the center point) to 1 (at the focus distance or beyond).
        /// </summary>
        /// <returns>The scroll focus ratio.</returns>
        protected float GetScrollFocusRatio()
        {
/* For horizontal, Lerp by distance between current x position and center point x position.
 * For vertical, Lerp by distance between current y position and center point y position.
 */
            float distance = ( m_Direction == eDirection.HORIZONTAL ) ? transform.position.x - m_RelativePosition.x : transform.position.y - m_RelativePosition.y;

            // Distance is measured in world units along the scroll axis only, so m_FocusDistance
            // must be greater than zero. Example: focus 2 and offset -1 give 0.5; offsets of 2 or
            // more give 1.
            float percentage = Mathf.Clamp01( Mathf.Abs( distance ) / m_FocusDistance );
            return percentage;
        }
    }
}
