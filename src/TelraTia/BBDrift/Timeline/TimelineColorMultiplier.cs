/*
 * Drives a "_Multiplier" float on the shared materials of a set of renderers. Start can swap in a
 * shader that has that property, then resets the value to 1. Update writes the serialized value
 * while multiplying is enabled, and OnDestroy puts 1 back.
 */
using UnityEngine;

namespace TelraTia.BBDrift.Timeline
{
  public class TimelineColorMultiplier : MonoBehaviour
  {
    const string MULTIPLY_PROPERTY = "_Multiplier";

    [SerializeField]
    private Renderer[] m_Renderers;
    [SerializeField]
    private float m_Value;
    [Space]
    [SerializeField]
    private bool m_MultiplyEnabled;
    [Space]
    [SerializeField]
    private bool m_OverrideShader;
    [SerializeField]
    private Shader m_MultiplyShader;
  
    void Start()
    {
      // The shader swap runs before the reset, so the reset also reaches materials whose shader
      // was just replaced.
      SetColorMultuplyShader();
      SetColorMultiplyValue(1.0f);
    }
  
    void Update()
    {
      if (m_MultiplyEnabled)
      {
        SetColorMultiplyValue(m_Value);
      }
    }

    void OnDestroy()
    {
      SetColorMultiplyValue(1.0f);
    }

    private void SetColorMultiplyValue(float value)
    {
      if (m_Renderers != null)
      {
        for (int i = 0; i < m_Renderers.Length; ++i)
        {
          // These are shared materials, so the value reaches every renderer that uses the same
          // material. The read before the write skips sets that would change nothing.
          if (m_Renderers[i].sharedMaterial.GetFloat(MULTIPLY_PROPERTY) != value)
          {
            m_Renderers[i].sharedMaterial.SetFloat(MULTIPLY_PROPERTY, value);
          }
        }
      }
    }

    private void SetColorMultuplyShader()
    {
      if (m_OverrideShader && m_MultiplyShader != null && m_Renderers != null)
      {
        for (int i = 0; i < m_Renderers.Length; ++i)
        {
          // Only materials that lack the property get the replacement shader. Materials that
          // already have it keep their own shader.
          if (!m_Renderers[i].sharedMaterial.HasProperty(MULTIPLY_PROPERTY))
          {
            m_Renderers[i].sharedMaterial.shader = m_MultiplyShader;
          }
        }
      }
    }
  }
}
