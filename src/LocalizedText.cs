using UnityEngine;

/// <summary>
/// A text that shows the localized string of its key, or m_DefaultText where it has no key or the key has no
/// translation. It is set at Start and by <see cref="SetKey"/>; without a key or a default it keeps what it was given.
/// </summary>
public class LocalizedText : BoundedText
{
    #region Variables

    public string m_LocalizedKey;

    public string m_DefaultText;

    #endregion

    #region Unity Methods

    protected virtual void Start()
    {
        RefreshText();
    }

    #endregion

    #region Public Methods

    public void SetKey(string key)
    {
        m_LocalizedKey = key;
        RefreshText();
    }

    public virtual void RefreshText()
    {
        if (!string.IsNullOrEmpty(m_LocalizedKey))
        {
            string localized = LocalizationManager.Instance.GetLocalizedString(m_LocalizedKey);
            bool isMissing = localized == m_LocalizedKey && !string.IsNullOrEmpty(m_DefaultText);
            UpdateText(isMissing ? m_DefaultText : localized);
        }
        else if (!string.IsNullOrEmpty(m_DefaultText))
        {
            UpdateText(m_DefaultText);
        }
    }

    #endregion
}
