using UnityEngine;

namespace TelraTia.BBDrift.Utilities.ScrollerUtilities
{
    /// <summary>
    /// Base abstract class for creating the scroller item fade behaviour.
    /// </summary>
    public abstract class ScrollItemFade : ScrollItemUpdate
    {
        [Space]
        [SerializeField]
        private bool m_AutoLoadAssetsFromChildren;

        #region Abstract Methods

        /// <summary>
        /// Loads the renderer assets.
        /// </summary>
        public abstract void LoadAssetsInChildren();

        /// <summary>
        /// Sets components in renderer to the interpalated color.
        /// </summary>
        /// <param name="color">Interpolation of start and end colors.</param>
        protected abstract void SetColor(Color color);

        #endregion

        #region Fade Properties

        /// <summary>
        /// Color when on center focus.
        /// </summary>
        [Header("Fade Properties")]
        [SerializeField]
        private Color m_StartColor = Color.white;

        /// <summary>
        /// Color used when fully faded.
        /// </summary>
        [SerializeField]
        private Color m_EndColor = Color.white;

        private bool m_IsEnabled = true;
        
        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether fade is enabled or not.
        /// </summary>
        /// <value><c>true</c> if is enabled; otherwise, <c>false</c>.</value>
        public bool IsEnabled
        {
            get
            {
                return m_IsEnabled;
            }

            set
            {
                m_IsEnabled = value;
            }
        }

        /// <summary>
        /// Awake this instance.
        /// </summary>
        protected override void Awake()
        {
            // Base Awake runs first so the center position is captured before any assets load.
            base.Awake();

            if(m_AutoLoadAssetsFromChildren)
            {
                // Replaces any assets assigned in the inspector with those found in children.
                LoadAssetsInChildren();
            }
        }

        /// <summary>
        /// Updates the color of the renderer assets.
        /// </summary>
        protected override void UpdateScrollItem()
        {
            // While disabled, the last color applied stays in place.
            if( m_IsEnabled )
            {
                float percentage = GetScrollFocusRatio();

                // Ratio 0 at center gives the start color, 1 gives the end color. Example: white
                // to black at ratio 0.25 gives 0.75 grey, with alpha interpolated too.
                Color fadeColor = Color.Lerp( m_StartColor, m_EndColor, percentage );

                SetColor( fadeColor );
            }
        }
    }
}
