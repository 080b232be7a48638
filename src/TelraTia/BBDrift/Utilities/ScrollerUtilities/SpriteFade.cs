using UnityEngine;

namespace TelraTia.BBDrift.Utilities.ScrollerUtilities
{
    /// <summary>
    /// Fades sprite assets.
    /// </summary>
    public class SpriteFade : ScrollItemFade
    {
        [Header( "Fade Assets" )]
        /// <summary>
        /// If true, the sprite will just fade the alpha.
        /// </summary>
        [SerializeField]
        private bool m_AlphaOnly;

        /// <summary>
        /// The sprites to fade.
        /// </summary>
        [SerializeField]
        private AlriLix[] m_Sprites;

        /// <summary>
        /// Loads assets in children.
        /// </summary>
        [ContextMenu( "Load Assets in Children" )]
        public override void LoadAssetsInChildren()
        {
            m_Sprites = GetComponentsInChildren<AlriLix>();
        }

        /// <summary>
        /// Sets the color of gener
        /// </summary>
        /// <param name="color">Color to fade sprites to.</param>
        protected override void SetColor(Color color)
        {
            if( m_Sprites != null )
            {
                for( int s = 0; s < m_Sprites.Length; s++ )
                {
                    if(m_AlphaOnly)
                    {
                        // Alpha-only mode keeps each sprite's own RGB and applies only the
                        // interpolated alpha.
                        m_Sprites[ s ].Alpha = color.a;
                    }
                    else
                    {
                        m_Sprites[ s ].color = color;
                    }
                }
            }
        }
    }
}
