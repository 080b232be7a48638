using UnityEngine;
using UnityEngine.Serialization;

namespace TelraTia.BBDrift {
    /// <summary>
    /// Adjusts an attached line renderer's width multiplier to adjust for non-uniform scaling as captured with start scale
    /// </summary>
    public class LineRendererScaleFixer : MonoBehaviour {
        #region PROPERTIES ============================================================================================
        [SerializeField]
        private LineRenderer m_LineRenderer;
        
        [SerializeField, FormerlySerializedAs("m_InitialLocalScale")]
        private Vector2 m_InitialScale;
        [SerializeField] 
        private bool m_UseLossyScale;
        
        private float m_InitialLaneWidth;
        #endregion
        
        #region UNITY ================================================================================================= 
        private void Awake() {
            if (m_LineRenderer != null) {
                // Captured once here. Width changes made elsewhere are overwritten on every
                // LateUpdate.
                m_InitialLaneWidth = m_LineRenderer.widthMultiplier;
            }
        }

        private void LateUpdate() {
            // Only the x scale is used. m_InitialScale comes from the inspector and is not
            // captured at runtime. An initial x of 1 with a current x of 2 doubles the width.
            if (enabled && m_LineRenderer != null) {
                // determine the width multiplier based on initial scale ratio with current scale
                if (m_UseLossyScale) {
                    // Lossy scale includes the scale of every parent.
                    m_LineRenderer.widthMultiplier = m_InitialLaneWidth * (transform.lossyScale.x / m_InitialScale.x);
                }
                else {
                    m_LineRenderer.widthMultiplier = m_InitialLaneWidth * (transform.localScale.x / m_InitialScale.x);
                }
            }
        }
        #endregion
    }
}
