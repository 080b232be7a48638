/*
 * Makes an object's width and height pulse around their starting size with one sine wave per axis.
 * Awake stores the starting scale and a random phase, then Update resets the scale every frame; z
 * is always set to 1.
 */
using UnityEngine;

// This script animates the hover visual effect by oscillating the object's scale

public class BackPanelHover : MonoBehaviour
{
    // MEMBERS
    // References
    [SerializeField] protected bool  m_InverseWidthFrequency = false;
    protected float m_FrequencyWidthStartOffset = 0.0f;

    [SerializeField] protected bool  m_InverseHeightFrequency = false;
    protected float m_FrequencyHeightStartOffset = 0.0f;

    [Header( "Width" )]
    [SerializeField] protected float m_WidthSpeed = 1.0f;
    [SerializeField] protected float m_WidthScalingMagnitude = .10f;
    [SerializeField] protected float m_FrequencyWidth = 3.0f;
    [Header( "Height" )]
    [SerializeField] protected float m_HeightSpeed = 1.0f;
    [SerializeField] protected float m_HeightScalingMagnitude = .10f;
    [SerializeField] protected float m_FrequencyHeight = 3.0f;

    // Other
    protected Vector2 m_StartingScale = Vector2.one;

    // METHODS
    // Monobeh Methods
    protected void Awake()
    {
        Init();
    }
    protected void Update()
    {
        UpdateScale();
    }

    // User Methods
    private void Init()
    {
        // Only x and y are kept here, because UpdateScale writes z as 1.
        m_StartingScale = transform.localScale;
        SetRandomAnimationOffset();
        UpdateScale();
    }
    private void UpdateScale()
    {
        // Calc Scale
        Vector3 LocalScale = new Vector3
        (
            m_StartingScale.x + GetScale( m_WidthScalingMagnitude, m_FrequencyWidthStartOffset, m_WidthSpeed, m_FrequencyWidth, m_InverseWidthFrequency ),
            m_StartingScale.y + GetScale( m_HeightScalingMagnitude, m_FrequencyHeightStartOffset, m_HeightSpeed, m_FrequencyHeight, m_InverseHeightFrequency ),
            1.0f
        );

        // Set Scale
        this.transform.localScale = LocalScale;
    }

    private void SetRandomAnimationOffset()
    {
        // C# % keeps the sign of a negative instance ID, so the offset lies between -99 and 99;
        // both axes share it, keeping them in phase.
        float RandomAnimationOffset = Random.Range(0f, 1f) * ( gameObject.GetInstanceID() % 100 );

        m_FrequencyHeightStartOffset = RandomAnimationOffset;
        m_FrequencyWidthStartOffset = RandomAnimationOffset;
    }

    private float GetScale( float magnitude, float startOffset, float speed, float frequencyScale, bool inverse )
    {
        // A zero frequency would divide by zero, so that axis stays unscaled. Example: magnitude
        // 0.1, speed 1 and frequency 3 give a swing of ±0.1 that repeats about every 18.85
        // seconds. Setting inverse flips the sign and so reverses the phase.
        if( frequencyScale != 0 )
            return Mathf.Sin( ( Time.time + startOffset ) * speed / frequencyScale * ( inverse ? -1 : 1 ) ) * magnitude;

        return 0f;
    }
}
