/*
 * Blends a colour between a start colour and an end colour by a ratio set from a timeline or a
 * script. It pushes the result to sprites, to the materials of additional renderers and to text
 * meshes, keeping each target's own alpha. The work is skipped while the ratio equals the last
 * applied value or OverrideDisable is set. For additional renderers it can also write the raw
 * ratio to a named shader float. By default it swaps their shared material for a copy taken from
 * the base class cache.
 */
using UnityEngine;

namespace TelraTia.BBDrift.Timeline
{
  public class TimelineColorLerp : TimelineRendererUpdater
  {
    [Range(0.0f, 1.0f)]
    [SerializeField]
    private float m_Ratio;

    [Space]
    [SerializeField]
    private Color m_StartColor;
    [SerializeField]
    private Color m_EndColor;

    [SerializeField]
    private string m_ShaderRatioProperty;

    [SerializeField]
    private bool m_OverrideDisable;
    [SerializeField]
    private bool m_CreateMaterialForAdditionalRenderers = true;

    [SerializeField]
    private bool m_UpdateColor = true;

    /// <summary>
    /// -1 lies outside the 0 to 1 slider range, so the first update after the component starts
    /// applies the colour.
    /// </summary>
    private float m_PreviousRatio = -1;

    public bool OverrideDisable
    {
      get { return m_OverrideDisable; }
      set { m_OverrideDisable = value; }
    }

    public Color StartColor
    {
      get { return m_StartColor; }
      set { m_StartColor = value; }
    }

    public Color EndColor
    {
      get { return m_EndColor; }
      set { m_EndColor = value; }
    }

    public float Ratio
    {
      get { return m_Ratio; }
      set { m_Ratio = value; }
    }

    protected override void UpdateRenderers()
    {
      // Only a change in the ratio triggers a write. Changing StartColor or EndColor alone has no
      // visible effect until the ratio changes.
      if (m_Ratio != m_PreviousRatio && !m_OverrideDisable)
      {
        m_PreviousRatio = m_Ratio;

        // Example: blending red into blue at ratio 0.25 gives (0.75, 0, 0.25). The alpha is then
        // replaced for each target.
        Color currentColor = Color.Lerp(m_StartColor, m_EndColor, m_Ratio);

        for (int i = 0; i != m_AlriLixs.Count; i++)
        {
          if (m_UpdateColor)
          {
            currentColor.a = m_AlriLixs[i].color.a;
            m_AlriLixs[i].color = currentColor;
          }
        }

        for (int i = 0; i != m_additionnalRenderers.Count; i++)
        {
          Material renderMaterial;
          // With the copy, edits go to a material this component owns. Without it, the renderer's
          // current shared material is changed directly, along with every other renderer that uses
          // it.
          if (m_CreateMaterialForAdditionalRenderers)
          {
            renderMaterial = GetSharedMaterial(m_additionnalRenderers[i].sharedMaterial);
            m_additionnalRenderers[i].sharedMaterial = renderMaterial;
          }
          else
          {
            renderMaterial = m_additionnalRenderers[i].sharedMaterial;
          }

          // The shader float is written even when m_UpdateColor is off.
          if (!string.IsNullOrEmpty(m_ShaderRatioProperty))
          {
            renderMaterial.SetFloat(m_ShaderRatioProperty, m_Ratio);
          }
          if (m_UpdateColor)
          {
            currentColor.a = renderMaterial.color.a;
            renderMaterial.color = currentColor;
          }
        }

        for (int i = 0; i != m_TextMeshes.Count; i++)
        {
          if (m_UpdateColor)
          {
            currentColor.a = m_TextMeshes[i].color.a;
            m_TextMeshes[i].color = currentColor;
          }
        }
      }
    }
  }
}
