using UnityEngine;

namespace TelraTia.BBDrift.BossLeaderboard
{
    public class TitleFollowTransform : MonoBehaviour
    {
        // The title should be hidden under/around the dial if we want it to fall off-screen
        const float HIDDEN_OFFSET = 1000;

        public Transform FollowTransform { get; set; }

        // The title never goes below this y coordinate while following
        [SerializeField] private float m_MinVerticalPosition;

        private Vector3 m_Position;

        void Awake()
        {
            // This is our reference y coordinate for this frame
            m_Position = transform.position;
        }

        void Update()
        {
            if (FollowTransform != null)
            {
                // Follow the transform's y coordinate, clamped to the minimum
                m_Position.y = Mathf.Max(m_MinVerticalPosition, FollowTransform.position.y);
            }
            else
            {
                m_Position.y = HIDDEN_OFFSET;
            }

            transform.position = m_Position;
        }
    }
}
