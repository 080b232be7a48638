using TelraTia.BBDrift.TextUtilities;
using UnityEngine;

/// <summary>
/// A localized text with glows (<see cref="TextOutline"/>) behind it, which <see cref="RefreshGlow"/> renders again
/// for the current text.
/// </summary>
public class HighlightLocalizedText : LocalizedText
{
    #region Variables

    [SerializeField]
    private TextOutline[] m_Glows = new TextOutline[0];

    #endregion

    #region Public Methods

    public override void RefreshText()
    {
        base.RefreshText();
        RefreshGlow();
    }

    public void RefreshGlow()
    {
        for (int i = 0; i < m_Glows.Length; i++)
        {
            m_Glows[i].Render();
        }
    }

    #endregion
}
