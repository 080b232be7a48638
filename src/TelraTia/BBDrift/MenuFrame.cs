using UnityEngine;

namespace TelraTia.BBDrift
{
    /// <summary>
    /// An energy ball running round a menu frame: while moving, m_Ball travels clockwise along the border of a
    /// rectangle of m_FrameSize centred on this object, at m_Speed units a second of real time (menus run while the
    /// game is paused).
    /// </summary>
    public class MenuFrame : MonoBehaviour
    {
        #region Variables

        [SerializeField]
        private Transform m_Ball;

        [SerializeField]
        private Vector2 m_FrameSize = new Vector2(4f, 2f);

        [SerializeField]
        private float m_Speed = 2f;

        private float m_Distance;
        private bool m_IsMoving;

        #endregion

        #region Unity Methods

        private void Update()
        {
            if (m_IsMoving)
            {
                float perimeter = 2f * (m_FrameSize.x + m_FrameSize.y);
                m_Distance = (m_Distance + m_Speed * Time.unscaledDeltaTime) % perimeter;
                m_Ball.localPosition = PointOnFrame(m_Distance);
            }
        }

        #endregion

        #region Public Methods

        public void StartMoving()
        {
            m_IsMoving = true;
        }

        public void StopMoving()
        {
            m_IsMoving = false;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The point at the given distance along the border, from the top-left corner, clockwise.
        /// </summary>
        private Vector3 PointOnFrame(float distance)
        {
            float halfWidth = m_FrameSize.x / 2f;
            float halfHeight = m_FrameSize.y / 2f;
            float z = m_Ball.localPosition.z;

            if (distance < m_FrameSize.x)
            {
                return new Vector3(-halfWidth + distance, halfHeight, z);
            }
            distance -= m_FrameSize.x;

            if (distance < m_FrameSize.y)
            {
                return new Vector3(halfWidth, halfHeight - distance, z);
            }
            distance -= m_FrameSize.y;

            if (distance < m_FrameSize.x)
            {
                return new Vector3(halfWidth - distance, -halfHeight, z);
            }
            distance -= m_FrameSize.x;

            return new Vector3(-halfWidth, -halfHeight + distance, z);
        }

        #endregion
    }
}
