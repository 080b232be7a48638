using TMPro;
using UnityEngine;

/// <summary>
/// A text that keeps inside its box. <see cref="UpdateText"/> sets the string of the text on this object or below it,
/// and each frame that text is scaled down, never up, so that its width fits m_MaxWidth (in the text's own units;
/// 0 leaves it unbounded).
/// </summary>
public abstract class BoundedText : MonoBehaviour
{
    #region Variables

    [SerializeField]
    protected float m_MaxWidth;

    private TMP_Text m_TextMeshPro;
    private TextMesh m_TextMesh;

    private Transform m_FittedTransform;
    private Vector3 m_BaseScale;

    #endregion

    #region Properties

    public string CurrentText
    {
        get
        {
            FindText();
            if (m_TextMeshPro != null)
            {
                return m_TextMeshPro.text;
            }
            if (m_TextMesh != null)
            {
                return m_TextMesh.text;
            }
            return string.Empty;
        }
    }

    #endregion

    #region Unity Methods

    protected virtual void LateUpdate()
    {
        Fit();
    }

    #endregion

    #region Public Methods

    public virtual void UpdateText(string text)
    {
        FindText();
        if (m_TextMeshPro != null)
        {
            m_TextMeshPro.text = text;
        }
        else if (m_TextMesh != null)
        {
            m_TextMesh.text = text;
        }
    }

    #endregion

    #region Private Methods

    private void FindText()
    {
        if (m_TextMeshPro == null && m_TextMesh == null)
        {
            m_TextMeshPro = GetComponentInChildren<TMP_Text>(true);
            if (m_TextMeshPro == null)
            {
                m_TextMesh = GetComponentInChildren<TextMesh>(true);
            }
        }
    }

    /// <summary>
    /// Scales the text down by the part of its width that passes the bound.
    /// </summary>
    private void Fit()
    {
        FindText();
        if (m_TextMeshPro == null || m_MaxWidth <= 0f)
        {
            return;
        }

        if (m_FittedTransform == null)
        {
            m_FittedTransform = m_TextMeshPro.transform;
            m_BaseScale = m_FittedTransform.localScale;
        }

        float width = m_TextMeshPro.renderedWidth;
        float ratio = width > m_MaxWidth ? m_MaxWidth / width : 1f;
        m_FittedTransform.localScale = new Vector3(m_BaseScale.x * ratio, m_BaseScale.y * ratio, m_BaseScale.z);
    }

    #endregion
}
