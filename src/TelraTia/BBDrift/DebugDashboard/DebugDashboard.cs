using UnityEngine;

namespace TelraTia.BBDrift.DebugDashboard
{
    /// <summary>
    /// Base of a debug panel: it wires its controls while it is shown and unwires them when it is hidden.
    /// </summary>
    public class DebugDashboard : MonoBehaviour
    {
        #region Unity Methods

        private void OnEnable()
        {
            SetupUI();
        }

        private void OnDisable()
        {
            ClearUI();
        }

        #endregion

        #region Dashboard Events

        /// <summary>
        /// Wires the panel's controls to their handlers.
        /// </summary>
        protected virtual void SetupUI()
        {
        }

        /// <summary>
        /// Unwires the panel's controls.
        /// </summary>
        protected virtual void ClearUI()
        {
        }

        #endregion
    }
}
