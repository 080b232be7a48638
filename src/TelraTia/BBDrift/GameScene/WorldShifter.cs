using System;
using UnityEngine;

namespace TelraTia.BBDrift.GameScene
{
    /// <summary>
    /// Keeps the run near the origin, where floats are precise: when the tracked object (in the shifted world) has
    /// gone further up the road than the shift distance, moves everything under the shifted transform back down by
    /// its height and tells the listeners by how much (what lives outside the shifted world, such as the cameras,
    /// follows through them).
    /// </summary>
    public class WorldShifter : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// The parent of the world's moving content (road, segments, entities, the player).
        /// </summary>
        [SerializeField]
        private Transform m_ShiftedTransform = null;

        /// <summary>
        /// The object whose height decides the shift.
        /// </summary>
        [SerializeField]
        private Transform m_Target = null;

        /// <summary>
        /// The height past which the world is shifted back.
        /// </summary>
        [SerializeField]
        private float m_ShiftDistance = 500f;

        #endregion

        #region Events

        /// <summary>
        /// Raised after a shift with the distance everything moved by.
        /// </summary>
        public event Action<Vector3> OnWorldShifted;

        #endregion

        #region Properties

        public Transform ShiftedTransform
        {
            get { return m_ShiftedTransform; }
        }

        #endregion

        #region MonoBehaviour

        private void LateUpdate()
        {
            if (m_Target.position.y < m_ShiftDistance)
            {
                return;
            }

            ShiftWorld(new Vector3(0f, -m_Target.position.y, 0f));
        }

        #endregion

        #region Private Methods

        private void ShiftWorld(Vector3 distance)
        {
            for (int i = 0; i < m_ShiftedTransform.childCount; ++i)
            {
                m_ShiftedTransform.GetChild(i).position += distance;
            }

            if (OnWorldShifted != null)
            {
                OnWorldShifted(distance);
            }
        }

        #endregion
    }
}
