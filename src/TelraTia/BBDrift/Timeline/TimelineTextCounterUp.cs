/*
 * Counts a number shown in text meshes from InitialValue up to TargetValue as a timeline drives
 * the ratio. The value is formatted as currency when flagged. The base class runs the update in
 * Start and LateUpdate, and the text is rewritten only when the ratio changes.
 */
using UnityEngine;

using Currencies = TelraTia.BBDrift.Currencies;

namespace TelraTia.BBDrift.Timeline
{
  public class TimelineTextCounterUp : TimelineRendererUpdater
  {
    public int InitialValue { get; set; }
    public int TargetValue { get; set; }

        [SerializeField]
    private int m_DebugTargetValue;
    [Range(0.0f, 1.0f)]
    [SerializeField]
    private float m_Ratio;
    [SerializeField]
    private bool m_IsCurrency;

    /// <summary>
    /// This starts at 0, so while the ratio stays at 0 nothing is written. The text keeps the 0 set
    /// in Awake even when InitialValue is not 0.
    /// </summary>
    private float m_PreviousRatio;

    protected override void Awake()
    {
      base.Awake();
      // TargetValue is seeded from the serialized field. Setting TargetValue from code later
      // overrides it.
      TargetValue = m_DebugTargetValue;
      SetText(FormatValue(0));
    }

    protected override void UpdateRenderers()
    {
      if (m_Ratio != m_PreviousRatio)
      {
        m_PreviousRatio = m_Ratio;

        // Ceiling rounds partial steps up. Example: counting from 0 to 10 at ratio 0.42 gives 4.2,
        // which is shown as 5.
        int currentValue = Mathf.CeilToInt(Mathf.Lerp(InitialValue, TargetValue, m_Ratio));

        SetText(FormatValue(currentValue));
      }
    }

    protected string FormatValue(int value)
    {
      string formatedValue = value.ToString();

      if (m_IsCurrency)
      {
        formatedValue = Currencies.CurrencyFormatter.FormatAmount(value);
      }

      return formatedValue;
    }

    protected void SetText(string valueText)
    {
      for (int i = 0; i != m_TextMeshes.Count; i++)
      {
        m_TextMeshes[i].text = valueText;
      }

      for (int i = 0; i != m_TextMeshesPro.Count; i++)
      {
        m_TextMeshesPro[i].text = valueText;
      }
    }
   }
}
