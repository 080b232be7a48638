using UnityEngine;

// Class that handles hiding/revealing a Driving Panel's background
// by passing left/right limits, a top cutoff and dimensions to its material.

public class BackPanelMasking : MonoBehaviour
{
    // MEMBERS
    internal class ShaderProperties
    {
        // Property Strings
        public const string TOP_CUTOFF = "_TopCutoff";
        public const string LEFT_LIMIT = "_LimitLeft";
        public const string RIGHT_LIMIT = "_LimitRight";
        public const string DIMENSIONS = "_Dimensions";
    }
    // Shader properties

    // References
    [SerializeField] protected Transform m_LimitLeft;
    [SerializeField] protected Transform m_LimitRight;
    [SerializeField] protected float m_TopRatioCutoff;
    [SerializeField] protected Vector2 m_Dimensions;
                     /// <summary>
                     /// Renderer.material gives this renderer its own material instance, so changes
                     /// here affect no other renderer sharing the asset.
                     /// </summary>
                     protected Material m_Material;

    [SerializeField] protected Shader m_ReplacementShader;


    // Public Property
    public float TopRatioCutoff
    {
        get { return m_TopRatioCutoff; }
        // Before Awake the material is null; the stored value is pushed to it in Awake instead.
        set
        {
            m_TopRatioCutoff = value;
            if( m_Material != null )
                m_Material.SetFloat( ShaderProperties.TOP_CUTOFF, m_TopRatioCutoff );
        }
    }

    public Vector2 Dimensions
    {
        get { return m_Dimensions; }
        set
        {
            m_Dimensions = value;
            if( m_Material != null )
                m_Material.SetVector( ShaderProperties.DIMENSIONS, m_Dimensions );
        }
    }

    // Other Members
    private float m_PreviousLeft; // for optimisation
    private float m_PreviousRight; // for optimisation


    // METHODS
    // Monobeh Methods
    private void Awake()
    {
        // reference should never be null, so no null check
        m_Material = GetComponent<MeshRenderer>().material;

        // null-check
        if( m_Material != null )
        {
            // The shader is swapped before any property is pushed, so the values go to the
            // material as it will render.
            if ( m_ReplacementShader != null )
            {
                m_Material.shader = m_ReplacementShader;
            }

            // Set Values upon Awake
            m_Material.SetFloat(  ShaderProperties.TOP_CUTOFF, m_TopRatioCutoff );
            m_Material.SetVector( ShaderProperties.DIMENSIONS, m_Dimensions );
            m_Material.SetFloat(  ShaderProperties.LEFT_LIMIT, m_LimitLeft.position.x );
            m_Material.SetFloat(  ShaderProperties.RIGHT_LIMIT, m_LimitRight.position.x );
        }

        // Both limit transforms must be assigned: they are read here even when the material is
        // null. Caching the pushed values lets LateUpdate skip unchanged limits.
        m_PreviousLeft = m_LimitLeft.position.x;
        m_PreviousRight = m_LimitRight.position.x;
    }

    /// <summary>
    /// Runs after Update so limits moved this frame reach the shader before rendering. Exact float
    /// comparison means any change in a limit's world x triggers a push.
    /// </summary>
    private void LateUpdate()
    {
        // null-check
        if( m_Material != null )
        {
            // optimisation - only set when it has changed
            if ( m_PreviousLeft != m_LimitLeft.position.x)
            {
                m_Material.SetFloat( ShaderProperties.LEFT_LIMIT, m_LimitLeft.position.x );
                m_PreviousLeft = m_LimitLeft.position.x;
            }
            // optimisation - only set when it has changed
            if (m_PreviousRight != m_LimitRight.position.x)
            {
                m_Material.SetFloat( ShaderProperties.RIGHT_LIMIT, m_LimitRight.position.x );
                m_PreviousRight = m_LimitRight.position.x;
            }
        }
    }
}
