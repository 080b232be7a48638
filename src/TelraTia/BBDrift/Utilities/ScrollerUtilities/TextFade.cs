using UnityEngine;

namespace TelraTia.BBDrift.Utilities.ScrollerUtilities
{
    /// <summary>
    /// Fades <see cref="TextMesh"/> objects on scroll. 
    /// </summary>
    public class TextFade : ScrollItemFade
    {
        #region Fade Assets

        /// <summary>
        /// Created during initialization. Contains all assets to be faded.
        /// </summary>
        [Header( "Fade Assets" )]
        [SerializeField]
        private TextMesh[] m_TextMeshes;

        #endregion

        /// <summary>
        /// Loads the assets in children.
        /// </summary>
        [ContextMenu( "Load Assets in Children" )]
        public override void LoadAssetsInChildren() // Have to be a component in children with Renderer attached
        {
            // Includes a TextMesh on this object itself, if present.
            m_TextMeshes = GetComponentsInChildren<TextMesh>();
        }

        /// <summary>
        /// Sets the color based on current renderer state.
        /// </summary>
        /// <param name="color">Color.</param>
        protected override void SetColor(Color color)
        {
            // A null array, such as before loading, makes this a no-op. All meshes get the same
            // color, overriding any per-mesh tint.
            if(m_TextMeshes != null)
            {
                for( int r = 0; r < m_TextMeshes.Length; r++ )
                {
                    m_TextMeshes[ r ].color = color;
                }
            }
        }
    }
}
