/*
 * Button that enables itself only while it sits vertically between two other colliders. Each
 * frame, its collider's bounds are compared against the top of the bottom collider and the bottom
 * of the top collider. The margins let it overlap either one by that amount.
 */
using UnityEngine;
namespace TelraTia.BBDrift
{
    public class StoreUIButton : ActionUIButton
    {
        [Tooltip("This top margin will take however much this value is off of the top bounds so even if it's covered/n by an additional x amound (were x is this value) then you can still click the button")]
        [SerializeField] protected float m_TopMargin;

        [Tooltip("This bottom margin will take however much this value is off of the bottom bounds so even if it's covered/nby an additional x amound (were x is this value) then you can still click the button")]
        [SerializeField] protected float m_BottomMargin;

        [SerializeField] protected Collider m_MyCollider;
        [SerializeField] protected Collider m_TopCollider;
        [SerializeField] protected Collider m_BottomCollider;

        protected void Update()
        {
            if (IsButtonWithinBounds())
            {
                SetEnabled(true);
            }
            else
            {
                SetEnabled(false);
            }
        }

        private bool IsButtonWithinBounds()
        {
            // Example: if the bottom collider's top is at 0 and the bottom margin is 0.5, the
            // button's lowest point may go down to just above -0.5. Both limits are strict.
            return m_MyCollider.bounds.min.y > m_BottomCollider.bounds.max.y - m_BottomMargin && m_MyCollider.bounds.max.y < m_TopCollider.bounds.min.y + m_TopMargin;
        }
    }
}
