using UnityEngine;

namespace TelraTia.BBDrift.Utilities.ScrollerUtilities
{
    /// <summary>
    /// Fades a renderer based on scrolled position.
    /// </summary>
    public class RendererFade : ScrollItemFade
    {
        #region Renderer Properties

        /// <summary>
        /// Renderers to fade.
        /// </summary>
        [Header("Fade Assets")]
        [SerializeField]
        private Renderer[] m_Renderers;

        /// <summary>
        /// If true this modules will copy the material from the current renderer to ensure unique colors.
        /// </summary>
        [SerializeField]
        private bool m_CopyMaterial;

        /// <summary>
        /// Sprite assets that will be set.
        /// </summary>
        [SerializeField]
        private AlriLix[] m_Sprites;

        [SerializeField]
        private LineRenderer[] m_LineRenderers;

        /// <summary>
        /// Cache's a material so we don't make multiple copies or instances
        /// </summary>
        private Material[] m_CachedMaterials;

        /// <summary>
        /// Whether or not we should use the shared mateiral of the renderer or gain an instance of the material.
        /// </summary>
        [SerializeField]
        private bool m_UseSharedMaterial = true;

        #endregion

        /// <summary>
        /// Loads all renderer assets in the children elements of this GameObject.
        /// </summary>
        [ContextMenu("Load Assets in Children")]
        public override void LoadAssetsInChildren()
        {
            // Collects only Renderers, including any on this object. Sprites and line renderers
            // keep their inspector assignments.
            m_Renderers = GetComponentsInChildren<Renderer>(); 
        }

       /// <summary>
        /// Sets the color based on current renderer state.
        /// </summary>
        /// <param name="color">Color.</param>
        protected override void SetColor(Color color)
        {
            if (m_Renderers != null)
            {
                for (int r = 0; r < m_Renderers.Length; r++)
                {
                    // Copies each renderer's material once and caches it by index, so renderers
                    // that started on a shared material stop sharing color changes.
                    if (m_CopyMaterial)
                    {
                        if (m_CachedMaterials == null)
                        {
                            // The cache is sized from the renderer count at first use.
                            m_CachedMaterials = new Material[m_Renderers.Length];
                        }
                        if (m_CachedMaterials[r] == null)
                        {
                            m_CachedMaterials[r] = new Material(m_Renderers[r].sharedMaterial);
                        }
                        m_Renderers[r].sharedMaterial = m_CachedMaterials[r];
                    }

                    // Writing sharedMaterial changes every renderer that uses that material. The
                    // material property gives this renderer its own instance on first access.
                    if (m_UseSharedMaterial )
                    {
                        m_Renderers[r].sharedMaterial.color = color;
                    }
                    else
                    {
                        m_Renderers[r].material.color = color;
                    }
                }
            }

            if (m_Sprites != null)
            {
                for (int s = 0; s < m_Sprites.Length; s++)
                {
                    m_Sprites[s].color = color;
                }
            }

            if (m_LineRenderers != null)
            {
                for (int l = 0; l < m_LineRenderers.Length; l++)
                {
                    // Both ends get the same color, so the line fades uniformly with no gradient.
                    m_LineRenderers[l].startColor = color;
                    m_LineRenderers[l].endColor = color;
                }
            }
        }
    }
}
