/*
 * Mirrors a TextMeshPro counter into a shadow TextMesh, rebuilding the shadow only when the main
 * text changes: periods are dropped, digits become "8", other characters are kept, and filler 8s
 * are prepended.
 */
using System.Text;
using TMPro;
using UnityEngine;

public class NumericalCounterShadow : MonoBehaviour {
	[SerializeField]
	private TextMeshPro m_MainText;
	[SerializeField]
	private TextMesh m_ShadowText;
  [SerializeField]
  private int m_CharacterCount = -1;
  [SerializeField]
  private int m_AlwaysAddedCharacterCounts = 0;

  private const string DIGIT_FILLER = "8";
  private string m_CurrentText;

	void Update () {
    if(m_CurrentText != m_MainText.text) {
      m_CurrentText = m_MainText.text;
      if(m_ShadowText != null) {
        ParseShadowText();
      }
    }
	}

  private void ParseShadowText() {
    var builder = new StringBuilder();
    string currentText = m_CurrentText.Replace(".", string.Empty);

    if(m_AlwaysAddedCharacterCounts > 0) {
      for(int i = 0; i < m_AlwaysAddedCharacterCounts; ++i) {
        builder.Append(DIGIT_FILLER);
      }
    }

    if(m_CharacterCount > 0) {
      // Pads to m_CharacterCount digits; e.g. count 5, one always-added filler, text "1.234" →
      // "1234" gives 1 + 1 + 4 = "888888". Longer text yields a negative bound and no padding.
      for(int i = 0; i < Mathf.Min(m_CharacterCount, m_CharacterCount - currentText.Length); ++i) {
        builder.Append(DIGIT_FILLER);
      }
    }

    for(int i = 0; i != currentText.Length; ++i) {
      if(char.IsDigit(currentText[i])) {
        builder.Append(DIGIT_FILLER);
      } else {
        builder.Append(currentText[i]);
      }
    }

    m_ShadowText.text = builder.ToString();
  }
}
