using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The message-box popups of the flow (GO_TO_MESSAGE_BOX_POPUP and GO_TO_YES_NO_MESSAGE_BOX_POPUP): they show the
/// title, the message and the button labels they are loaded with (keys TITLE, MESSAGE, YES and NO); a text whose key
/// is not given keeps what the popup shows by default. Their buttons are flow actions (CLOSE, YES, NO).
/// </summary>
public class MessageBoxView : View
{
    #region Consts

    private const string TITLE_KEY = "TITLE";
    private const string MESSAGE_KEY = "MESSAGE";
    private const string YES_KEY = "YES";
    private const string NO_KEY = "NO";

    #endregion

    #region Variables

    [SerializeField]
    private BoundedText m_TitleText;

    [SerializeField]
    private BoundedText m_MessageText;

    [SerializeField]
    private BoundedText m_YesText;

    [SerializeField]
    private BoundedText m_NoText;

    #endregion

    #region View Life

    public override void OnViewLoaded(Dictionary<string, object> parameters)
    {
        base.OnViewLoaded(parameters);

        SetText(m_TitleText, TITLE_KEY);
        SetText(m_MessageText, MESSAGE_KEY);
        SetText(m_YesText, YES_KEY);
        SetText(m_NoText, NO_KEY);
    }

    #endregion

    #region Private Methods

    private void SetText(BoundedText text, string key)
    {
        if (text != null && m_Parameters != null && m_Parameters.ContainsKey(key))
        {
            text.UpdateText((string)m_Parameters[key]);
        }
    }

    #endregion
}
