/*
 * Flashes an enemy's sprites whenever its health component reports a positive hit. InitFlash has
 * to run first: it collects every AlriLix below this object, points their shared materials at the
 * flashing shader, registers ResetColor as the timer's done callback and subscribes to OnHit. A
 * hit starts the timer and drops each sprite's blue channel to 0.1. Update then raises that
 * channel a little each frame while blinking, and ResetColor sets it back to 1 and ends the blink.
 */
using System.Collections.Generic;
using UnityEngine;
using TelraTia.BBDrift.GameScene.Health;

namespace TelraTia.BBDrift.Enemy
{
    public class EnemyFlashOnDamaged : MonoBehaviour
    {
        #region Constants

        /// <summary>
        /// Loaded by name through Shader.Find in InitFlash, so the shader has to be available in
        /// the build when InitFlash runs.
        /// </summary>
        private const string FLASHING_COLOR_RAMP_SHADER = "BeatRider/FlashingColorRamp";
        private const string FLASHING_COLOR_SHADER_KEY  = "_FlashColor";
        private const string DISABLE_COLOUR_RAMP_KEY    = "DISABLE_COLOUR_RAMP";

        // Taking this to stop the white-out state
        private const float MAX_FLASH_RATIO = 0.9f;

        #endregion
        #region Member Variables

        [SerializeField]
        private HealthComponent           m_HealthComponent;
        [SerializeField]
        private Color                     m_BlinkColor      = Color.white;
        [SerializeField]
        private float                     m_BlinkDuration   = 0.2f;
                /// <summary>
                /// Filled only by InitFlash; entries are null-checked on every pass because a
                /// collected sprite can be destroyed later.
                /// </summary>
                private List<AlriLix> m_Sprites         = new List<AlriLix>();
                /// <summary>
                /// Its m_OnDone is set to ResetColor in InitFlash, which is how a blink ends.
                /// </summary>
                private Timer             m_BlinkTimer      = new Timer(0f,false);
                private Shader            m_ColorRampFlashingShader;
                /// <summary>
                /// Scratch value reused by every loop: read a sprite's color, change only the blue
                /// channel, then write it back so the other channels stay as they were.
                /// </summary>
                private Color             m_CachedColor;
                /// <summary>
                /// Gates Update, so UpdateFlash and the timer tick only run between a hit and
                /// ResetColor.
                /// </summary>
                private bool              m_IsBlinking      = false;
    
        #endregion
        #region Unity Methods

        private void Update()
        {
            if (m_IsBlinking)
            {
                UpdateFlash();
            }
        }

        #endregion
        #region Public Methods

        /// <summary>
        /// The true argument in the includeInactive overload also collects sprites on inactive
        /// children. Changing sharedMaterial edits the material asset that every renderer using it
        /// shares, not a per-renderer copy.
        /// </summary>
        public void InitFlash(bool useColorRamp = true)
        {
            m_Sprites                   = new List<AlriLix>(gameObject.GetComponentsInChildren<AlriLix>(true));
            m_ColorRampFlashingShader   = Shader.Find(FLASHING_COLOR_RAMP_SHADER);
            m_BlinkTimer.m_OnDone       = ResetColor;

            for (int i = 0; i < m_Sprites.Count; ++i)
            {
                if (m_Sprites[i] != null)
                {
                    m_Sprites[i].MeshRenderer.sharedMaterial.shader = m_ColorRampFlashingShader;
                    m_Sprites[i].MeshRenderer.sharedMaterial.SetColor(FLASHING_COLOR_SHADER_KEY,m_BlinkColor);

                    if (useColorRamp)
                    {
                        m_Sprites[i].MeshRenderer.sharedMaterial.DisableKeyword(DISABLE_COLOUR_RAMP_KEY);
                    }
                    else
                    {
                        m_Sprites[i].MeshRenderer.sharedMaterial.EnableKeyword(DISABLE_COLOUR_RAMP_KEY);
                    }
                }
            }
            // Unsubscribing before subscribing means calling InitFlash again leaves a single OnHit
            // handler instead of stacking duplicates.
            m_HealthComponent.OnHit  -= OnHit;
            m_HealthComponent.OnHit  += OnHit;
        }

        #endregion
        #region Private Methods

        private void OnHit(float amount)
        {
            // Hits of zero or less are ignored. A hit during a running flash restarts the timer
            // and the fade starts over.
            if (amount > 0)
            {
                m_BlinkTimer.Start(m_BlinkDuration);
                m_IsBlinking = true;
                for (int i = 0; i < m_Sprites.Count; ++i)
                {
                    if (m_Sprites[i] != null)
                    {
                        m_CachedColor = m_Sprites[i].color;
                        m_CachedColor.b = 1 - MAX_FLASH_RATIO;
                        m_Sprites[i].color = m_CachedColor;
                    }
                }
            }
        }

        private void UpdateFlash()
        {
            // The ratio is offset by 0.5 and capped at 0.9 on the next write. With a 0.2 duration
            // and TimeLeft 0.2, 1.5 is capped to 0.9, so blue is 0.1. TimeLeft 0.05 gives 0.75, so
            // blue is 0.25. TimeLeft 0 gives 0.5, so blue is 0.5.
            float timeLeft = (m_BlinkTimer.TimeLeft/m_BlinkDuration) + 0.5f;
            for (int i = 0; i < m_Sprites.Count; ++i)
            {
                if (m_Sprites[i] != null)
                {
                    m_CachedColor = m_Sprites[i].color;
                    m_CachedColor.b = 1 - Mathf.Min(timeLeft,MAX_FLASH_RATIO);
                    m_Sprites[i].color = m_CachedColor;
                }
            }

            // The timer is ticked after the colors are written, so any done callback fired here
            // runs ResetColor after this frame's fade value.
            m_BlinkTimer.Update();
        }

        private void ResetColor()
        {
            // Acts only during a blink, so a stray done callback cannot overwrite the blue channel
            // of sprites that are not flashing.
            if (m_IsBlinking)
            {
                for (int i = 0; i < m_Sprites.Count; ++i)
                {
                    if (m_Sprites[i] != null)
                    {
                        m_CachedColor = m_Sprites[i].color;
                        m_CachedColor.b = 1;
                        m_Sprites[i].color = m_CachedColor;
                    }
                }
                m_IsBlinking = false;
            }
        }
    
        #endregion
    }
}
