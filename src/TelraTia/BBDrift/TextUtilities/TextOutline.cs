using TMPro;
using UnityEngine;

namespace TelraTia.BBDrift.TextUtilities
{
    /// <summary>
    /// The glow or outline behind a text: a render of the text shown by m_OutlineRenderer. <see cref="Render"/> brings
    /// it up to date with the text (shown only while the text has characters, at the text's alpha); with
    /// RenderOnUpdate it does so every frame, while the text animates.
    /// </summary>
    public class TextOutline : MonoBehaviour
    {
        #region Variables

        [SerializeField]
        private TMP_Text m_Text;

        [SerializeField]
        private Renderer m_OutlineRenderer;

        [SerializeField]
        private bool m_RenderOnUpdate;

        private Material m_OutlineMaterial;
        private Color m_OutlineColor;
        private bool m_IsInitialized;

        #endregion

        #region Properties

        public bool RenderOnUpdate
        {
            set { m_RenderOnUpdate = value; }
        }

        #endregion

        #region Unity Methods

        private void LateUpdate()
        {
            if (m_RenderOnUpdate)
            {
                Render();
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gives the outline its own material, whose colour is the outline's full colour.
        /// </summary>
        public void Initialize()
        {
            if (!m_IsInitialized)
            {
                m_IsInitialized = true;
                m_OutlineMaterial = m_OutlineRenderer.material;
                m_OutlineColor = m_OutlineMaterial.color;
            }
        }

        public void Render()
        {
            Initialize();

            m_OutlineRenderer.enabled = !string.IsNullOrEmpty(m_Text.text);

            Color color = m_OutlineColor;
            color.a *= m_Text.color.a;
            m_OutlineMaterial.color = color;
        }

        #endregion
    }
}
