using UnityEngine;

namespace TelraTia.BBDrift
{
    /// <summary>
    /// Keeps an object at the same place in the camera's view when the view is not the size the layout was made for:
    /// at Start its local position is scaled by the ratio of the camera's visible size to m_ReferenceSize, on the
    /// chosen axes.
    /// </summary>
    public class RepositionToResizeCam : MonoBehaviour
    {
        public enum eAxis
        {
            BOTH,
            X_ONLY,
            Y_ONLY
        }

        #region Variables

        [SerializeField]
        private Camera m_Camera;

        [SerializeField]
        private eAxis m_Axis;

        [Tooltip("The visible width and height of the camera the layout was made for.")]
        [SerializeField]
        private Vector2 m_ReferenceSize = new Vector2(11.25f, 20f);

        #endregion

        #region Unity Methods

        private void Start()
        {
            float visibleHeight = 2f * m_Camera.orthographicSize;
            float visibleWidth = visibleHeight * m_Camera.aspect;

            Vector3 position = transform.localPosition;
            if (m_Axis != eAxis.Y_ONLY)
            {
                position.x *= visibleWidth / m_ReferenceSize.x;
            }
            if (m_Axis != eAxis.X_ONLY)
            {
                position.y *= visibleHeight / m_ReferenceSize.y;
            }
            transform.localPosition = position;
        }

        #endregion
    }
}
