/*
 * A fade that can remap the 0 to 1 fade value into a band between a minimum and a maximum alpha
 * before applying it to the same targets as TimelineFade. It replaces the parent update entirely,
 * so m_ForceAlpha and premultiplied alpha have no effect here. The fade is applied only when its
 * value differs from the last one applied.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TelraTia.BBDrift.Timeline
{
  public class TimelineFadeClamped : TimelineFade
  {
    [SerializeField]
    private bool m_UseClampValues;

    [Range(0.0f, 1.0f)]
    [SerializeField]
    private float m_MinAlpha;

    [Range(0.0f, 1.0f)]
    [SerializeField]
    private float m_MaxAlpha = 1;

    public bool UseClampAlpha
    {
      get { return m_UseClampValues; }
      set { m_UseClampValues = value; }
    }

    public float MinAlpha
    {
      get { return m_MinAlpha; }
      set { m_MinAlpha = value; }
    }

    public float MaxAlpha
    {
      get { return m_MaxAlpha; }
      set { m_MaxAlpha = value; }
    }
    protected override void UpdateRenderers()
    {
      // Changing MinAlpha, MaxAlpha or UseClampAlpha alone does not reapply anything until the
      // fade value itself changes.
      if (m_AlphaOverride != m_PreviousAlphaOverride)
      {
        m_PreviousAlphaOverride = m_AlphaOverride;

        float alpha = m_AlphaOverride;

        if (m_UseClampValues)
        {
          // Example: with min 0.2 and max 0.8, a fade of 0.25 gives 0.35, a fade of 0 gives 0.2
          // and a fade of 1 gives 0.8. Mathf.Lerp clamps the fade value to the 0 to 1 range first.
          alpha = Mathf.Lerp(m_MinAlpha, m_MaxAlpha, m_AlphaOverride);
        }

        for (int i = 0; i != m_AlriLixs.Count; i++)
        {
          m_AlriLixs[i].Alpha = alpha;
        }

        for (int i = 0; i != m_additionnalRenderers.Count; i++)
        {
          Material renderMaterial = GetSharedMaterial(m_additionnalRenderers[i].sharedMaterial);
          m_additionnalRenderers[i].sharedMaterial = renderMaterial;

          // Unlike the parent, only the alpha is replaced here. The material's RGB is always kept.
          Color currentColor = renderMaterial.color;
          currentColor.a = alpha;
          renderMaterial.color = currentColor;
        }

        for (int i = 0; i != m_TextMeshes.Count; i++)
        {
          Color currentColor = m_TextMeshes[i].color;
          currentColor.a = alpha;
          m_TextMeshes[i].color = currentColor;
        }

        for (int i = 0; i != m_TextMeshesPro.Count; i++)
        {
          var textMeshPro = m_TextMeshesPro[i] as Graphic;
          Color currentColor = textMeshPro.color;
          currentColor.a = alpha;
          textMeshPro.color = currentColor;
        }

        for (int i = 0; i != m_TextGlows.Count; i++)
        {
          m_TextGlows[i].Render();
        }
      }
    }
  }
}
