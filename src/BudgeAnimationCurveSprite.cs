/*
 * Adds float fields to the sprite renderer that animation curves can drive, applying each during
 * LateUpdate when its flag is set. The sprite id is rounded to the nearest index. Alpha reaches
 * the mesh only when it changed since the last applied value. The renderer is enabled when its
 * float reaches m_EnabledThreshold.
 */
using UnityEngine;

public class BudgeAnimationCurveSprite : AlriLix
{
    [HideInInspector, SerializeField] protected bool m_IsAnimatingSpriteId;
    [HideInInspector, SerializeField] protected float m_AnimationSpriteId;
    
    [HideInInspector, SerializeField] protected bool m_IsAnimatingAlpha;
    
    [HideInInspector, SerializeField] protected bool m_IsAnimatingRenderer;
    public float m_EnabledThreshold = 0.5f;
    [HideInInspector, SerializeField] protected float m_IsRendererEnabled = 1;
    
    /// <summary>
    /// NaN never equals any value, so the first animated frame always applies alpha.
    /// </summary>
    protected float m_PrevAlpha = float.NaN;
    
    private Renderer m_Renderer;
    
    //--------------------------------------
    // Getters/Setters
    //--------------------------------------
    public bool IsAnimatingSpriteId
    {
        get { return m_IsAnimatingSpriteId; }
        set { m_IsAnimatingSpriteId = value; }
    }

    public float AnimationSpriteId
    {
        get { return m_AnimationSpriteId; }
        set
        {
            m_AnimationSpriteId = value;
            // The cast truncates, e.g. 2.7 gives sprite 2, whereas LateUpdate rounds it to 3.
            SpriteId = (int)m_AnimationSpriteId;
        }
    }

    public bool IsAnimatingAlpha
    {
        get { return m_IsAnimatingAlpha; }
        set { m_IsAnimatingAlpha = value; }
    }
    
    public bool IsAnimatingRenderer
    {
        get { return m_IsAnimatingRenderer; }
        set { m_IsAnimatingRenderer = value; }
    }

    public float IsRendererEnabled
    {
        // Reports the renderer's actual state, not the stored float.
        get { return Renderer.enabled ? 1 : 0; }
        set 
        { 
            m_IsRendererEnabled = value;
            // With the default threshold 0.5, a value of 0.49 disables the renderer and 0.5
            // enables it.
            Renderer.enabled = m_IsRendererEnabled >= m_EnabledThreshold;
        }
    }

    private Renderer Renderer
    {
        get
        {
            if (m_Renderer == null)
                m_Renderer = GetComponent<Renderer>();

            return m_Renderer;
        }
    }
    
    //--------------------------------------
    //  Methods
    //--------------------------------------
    protected virtual void LateUpdate()
    {
        if (m_IsAnimatingSpriteId)
            SpriteId = Mathf.RoundToInt(m_AnimationSpriteId);
        
        if (m_IsAnimatingAlpha)
        {
            // Reads the field directly, so a value written by animation is applied here even
            // though no setter ran.
            if (m_PrevAlpha != m_Alpha)
            {
              m_PrevAlpha = m_Alpha;
              SetAlpha(m_Alpha);
            }
        }

        if (m_IsAnimatingRenderer)
        {
            Renderer.enabled = m_IsRendererEnabled >= m_EnabledThreshold;
        }
    }
}
