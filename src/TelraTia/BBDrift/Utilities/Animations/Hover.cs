/*
 * Bobs a transform along an ellipse around the position it has when hovering starts. X follows
 * cosine and y follows sine, each with its own speed, distance and starting phase. Setting
 * IsHovering to true captures that start position and applies the first step at once. Update then
 * advances the motion each frame unless the game is paused. Turning hovering off can move the
 * object back to the position recorded in Awake, which can differ from where hovering began.
 */
using TelraTia.BBDrift;

using UnityEngine;

namespace TelraTia.BBDrift.Utilities.Animations
{
  public class Hover : MonoBehaviour
  {
    [SerializeField]
    protected float m_HorizontalTimeOffset;
    [SerializeField]
    protected float m_VerticalTimeOffset;

    [Header("Horizontal")]
    [SerializeField]
    protected float m_HorizontalFloatDistance = 0.05f;
    [SerializeField]
    protected float m_HorizontalFloatSpeed = 1f;

    [Header("Vertical")]
    [SerializeField]
    protected float m_VerticalFloatDistance = 0.05f;
    [SerializeField]
    protected float m_VerticalFloatSpeed = 1f;

    [Header("Initialization")]
    [SerializeField]
    protected bool m_PlayOnAwake;

    [SerializeField]
    protected bool m_UseLocalPosition = true;
    [SerializeField]
    protected bool m_RevertToInitialPositionOnStop = true;

    [SerializeField]
    protected bool m_UseScaledTime = true;

    /// <summary>
    /// Recorded once in Awake and used only when hovering stops. m_StartPosition, captured each
    /// time hovering starts, is the centre the motion moves around.
    /// </summary>
    protected Vector3 m_InitialPosition;
    protected Vector3 m_StartPosition;
    protected float m_HorizontalFloatTimer;
    protected float m_VerticalFloatTimer;
    protected float m_HorizontalFloatOffset;
    protected float m_VerticalFloatOffset;

    protected bool m_IsHovering;


    public float HorizontalFloatDistance
    {
      get { return m_HorizontalFloatDistance; }
      set { m_HorizontalFloatDistance = value; }
    }

    public float HorizontalFloatSpeed
    {
      get { return m_HorizontalFloatSpeed; }
      set { m_HorizontalFloatSpeed = value; }
    }

    public float VerticalFloatDistance
    {
      get { return m_VerticalFloatDistance; }
      set { m_VerticalFloatDistance = value; }
    }

    public float VerticalFloatSpeed
    {
      get { return m_VerticalFloatSpeed; }
      set { m_VerticalFloatSpeed = value; }
    }

    public bool IsHovering
    {
      get { return m_IsHovering; }
      set
      {
        if (value != m_IsHovering)
        {
          if (value)
          {
            m_StartPosition = m_UseLocalPosition ? transform.localPosition : transform.position;
            // The horizontal phase starts at π/2, where cosine is 0, and the vertical phase starts
            // at 0, where sine is 0. With no offsets, the motion therefore begins at the start
            // position instead of jumping sideways.
            m_HorizontalFloatTimer = (Mathf.PI / 2) + m_HorizontalTimeOffset;
            m_VerticalFloatTimer = m_VerticalTimeOffset;
            // The first step is applied before m_IsHovering is set, in the same call.
            UpdateHover();
          }
          else if (m_RevertToInitialPositionOnStop)
          {
            if (m_UseLocalPosition)
            {
              transform.localPosition = m_InitialPosition;
            }
            else
            {
              transform.position = m_InitialPosition;
            }
          }

          m_IsHovering = value;
        }
      }
    }

    protected virtual void Awake()
    {
      m_InitialPosition = m_UseLocalPosition ? transform.localPosition : transform.position;

      if (m_PlayOnAwake)
      {
        IsHovering = true;
      }
    }

    protected virtual void Update()
    {
      // While paused, the phases do not advance, so the hover resumes from the same point.
      if (PauseManager.Instance.IsPaused)
      {
        return;
      }

      if (gameObject.activeSelf && m_IsHovering)
      {
        UpdateHover();
      }
    }

    protected virtual void UpdateHover()
    {
      // Scaled time slows or stops the hover along with Time.timeScale. Unscaled time keeps it
      // moving even at a timeScale of 0.
      float deltaTime = Time.deltaTime;
      if (!m_UseScaledTime)
      {
        deltaTime = Time.unscaledDeltaTime;
      }

      // Only this frame's step is wrapped by the modulo. Example: a speed of 1 over 0.02 s adds
      // 0.02 radians, so one full cycle takes about 6.28 s.
      m_HorizontalFloatTimer += deltaTime * m_HorizontalFloatSpeed % (2f * Mathf.PI);
      m_VerticalFloatTimer += deltaTime * m_VerticalFloatSpeed % (2f * Mathf.PI);

      m_HorizontalFloatOffset = m_StartPosition.x + Mathf.Cos(m_HorizontalFloatTimer) * m_HorizontalFloatDistance;
      m_VerticalFloatOffset = m_StartPosition.y + Mathf.Sin(m_VerticalFloatTimer) * m_VerticalFloatDistance;

      if (m_UseLocalPosition)
      {
        // Z comes from the current transform, not from the start position, so a z set elsewhere is
        // kept.
        transform.localPosition = new Vector3(m_HorizontalFloatOffset, m_VerticalFloatOffset, transform.localPosition.z);
      }
      else
      {
        transform.position = new Vector3(m_HorizontalFloatOffset, m_VerticalFloatOffset, transform.position.z);
      }
    }
  }
}
