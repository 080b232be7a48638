/*
 * Fades a group of sprites, renderers and text to one alpha, set from a timeline or through the
 * Alpha property. The fade is applied in the base class Start and LateUpdate, but only when the
 * value changed or m_ForceAlpha is set. Additional renderers get a material copy from the base
 * class cache. With premultiplied alpha, their RGB becomes a grey equal to the alpha. Text
 * outlines are rendered again at the end.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace TelraTia.BBDrift.Timeline
{
  public class TimelineFade : TimelineRendererUpdater
  {
    [Range(0.0f, 1.0f)]
    [SerializeField]
    protected float m_AlphaOverride;

    [SerializeField]
    protected bool m_ForceAlpha;

    [Space]
    [SerializeField]
    protected bool m_PremulAlpha;

    protected float m_PreviousAlphaOverride = -1;

    public float Alpha
    {
      get { return m_AlphaOverride; }
      set { m_AlphaOverride = value; }
    }

    protected override void UpdateRenderers()
    {
      if (m_AlphaOverride != m_PreviousAlphaOverride || m_ForceAlpha)
      {
        m_PreviousAlphaOverride = m_AlphaOverride;

        for (int i = 0; i != m_AlriLixs.Count; i++)
        {
          m_AlriLixs[i].Alpha = m_AlphaOverride;
        }

        for (int i = 0; i != m_additionnalRenderers.Count; i++)
        {
          Material renderMaterial = GetSharedMaterial(m_additionnalRenderers[i].sharedMaterial);
          m_additionnalRenderers[i].sharedMaterial = renderMaterial;

          // Example: with premultiplied alpha at 0.4, the colour becomes (0.4, 0.4, 0.4, 0.4) and
          // the material's own tint is replaced. Without it, only the alpha channel changes.
          Color currentColor = !m_PremulAlpha ? renderMaterial.color : Color.Lerp(Color.black, Color.white, m_AlphaOverride);
          currentColor.a = m_AlphaOverride;
          renderMaterial.color = currentColor;
          
          
        }

        for (int i = 0; i != m_TextMeshes.Count; i++)
        {
          Color currentColor = m_TextMeshes[i].color;
          currentColor.a = m_AlphaOverride;
          m_TextMeshes[i].color = currentColor;
        }

        for (int i = 0; i != m_TextMeshesPro.Count; i++)
        {
          // TextMeshPro derives from Graphic through TMP_Text, so the cast reaches its color
          // property.
          var textMeshPro = m_TextMeshesPro[i] as Graphic;
          Color currentColor = textMeshPro.color;
          currentColor.a = m_AlphaOverride;
          textMeshPro.color = currentColor;
        }

        // Outlines are rendered last, after every text alpha has been written.
        for (int i = 0; i != m_TextGlows.Count; i++)
        {
          m_TextGlows[i].Render();
        }
      }
    }
  }
}
