/*
 * Shakes a transform while m_ShakeEnabled is set, moving it along an ellipse around the position
 * captured when shaking started. Cosine drives x and sine drives y, each with its own phase
 * advanced in unscaled time. When the flag clears, both phases reset and the transform returns
 * once to the captured position.
 */
using UnityEngine;

namespace TelraTia.BBDrift.Timeline
{
  public class TimelineShake : MonoBehaviour
  {
    [SerializeField]
    private bool m_ShakeEnabled;

    private bool m_ShakeWasEnabled;

    private Vector3 m_InitialPosition;
    private Vector3 m_CurrentPosition;

    [SerializeField]
    private bool m_UseLocalPosition = true;

    [Header("Horizontal Variables")]
    [SerializeField]
    private float m_HorizontalShakeDistance = 2.0f;
    [SerializeField]
    private float m_HorizontalShakeMultiplier = 15.0f;

    [Header("Vertical Variables")]
    [SerializeField]
    private float m_VerticalShakeDistance = 2.0f;
    [SerializeField]
    private float m_VerticalShakeMultiplier = 15.0f;

    //Timers
    private float m_HorizontalShakeTimer;
    private float m_VerticalShakeTimer;

    void LateUpdate()
    {
      // The rest position is captured only on the frame shaking turns on. Any move made to the
      // object while it shakes is overwritten.
      if (!m_ShakeWasEnabled && m_ShakeEnabled)
      {
        m_InitialPosition = m_UseLocalPosition ? transform.localPosition : transform.position;
      }

      if (m_ShakeEnabled)
      {
        ShakeUpdate();
      }
      else
      {
        // With both phases at zero, the computed x sits one full distance to the right of the rest
        // position, because cos(0) is 1. The next shake therefore begins near that point.
        m_HorizontalShakeTimer = 0;
        m_VerticalShakeTimer = 0;
        SetShakePosition();

        if (m_ShakeWasEnabled)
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
      }

      m_ShakeWasEnabled = m_ShakeEnabled;
    }

    void ShakeUpdate()
    {
      // % binds tighter than +=, so only this frame's step is wrapped into 0 to 2π while the phase
      // keeps growing. Example: a multiplier of 15 over 0.016 s adds 0.24 radians.
      m_HorizontalShakeTimer += Time.unscaledDeltaTime * m_HorizontalShakeMultiplier % (2 * Mathf.PI);
      m_VerticalShakeTimer += Time.unscaledDeltaTime * m_VerticalShakeMultiplier % (2 * Mathf.PI);

      SetShakePosition();

      if (m_UseLocalPosition)
      {
        transform.localPosition = m_CurrentPosition;
      }
      else
      {
        transform.position = m_CurrentPosition;
      }
    }

    private void SetShakePosition()
    {
      m_CurrentPosition.x = m_InitialPosition.x + Mathf.Cos(m_HorizontalShakeTimer) * m_HorizontalShakeDistance;
      m_CurrentPosition.y = m_InitialPosition.y + Mathf.Sin(m_VerticalShakeTimer) * m_VerticalShakeDistance;
      m_CurrentPosition.z = m_InitialPosition.z;
    }
  }
}
