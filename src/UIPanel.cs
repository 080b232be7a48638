using DG.Tweening;
using UnityEngine;

/// <summary>
/// A part of a menu that shows and hides, at once or animated: it slides in from m_HiddenOffset (move) and/or grows
/// from nothing (scale), and the other way out; once hidden its object is inactive.
/// </summary>
public class UIPanel : MonoBehaviour
{
    #region Variables

    [SerializeField]
    private float m_Duration = 0.25f;

    [SerializeField]
    private Ease m_Ease = Ease.OutQuad;

    [Tooltip("Local offset of the panel when hidden, from where it slides in.")]
    [SerializeField]
    private Vector3 m_HiddenOffset = new Vector3(0f, -5f, 0f);

    private Vector3 m_ShownPosition;
    private Vector3 m_ShownScale;
    private bool m_HasShownPose;

    private bool m_IsHidden;
    private bool m_Scale;
    private bool m_Move;
    private float m_ShownRatio = 1f;
    private Tween m_Tween;

    #endregion

    #region Properties

    /// <summary>
    /// Hidden by Hide, or, before any Show or Hide, by its object being inactive.
    /// </summary>
    public bool IsHidden
    {
        get { return m_HasShownPose ? m_IsHidden : !gameObject.activeSelf; }
    }

    #endregion

    #region Unity Methods

    private void Awake()
    {
        KeepShownPose();
    }

    private void OnDestroy()
    {
        KillTween();
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Shows the panel, sliding in when animated.
    /// </summary>
    public void Show(bool animate)
    {
        Show(animate, false, true);
    }

    public void Show(bool animate, bool scale, bool move)
    {
        KeepShownPose();
        m_IsHidden = false;
        gameObject.SetActive(true);
        Play(1f, animate, scale, move);
    }

    public void Hide()
    {
        Hide(true);
    }

    /// <summary>
    /// Hides the panel, sliding out when animated.
    /// </summary>
    public void Hide(bool animate)
    {
        Hide(animate, false, true);
    }

    public void Hide(bool animate, bool scale, bool move)
    {
        KeepShownPose();
        m_IsHidden = true;
        Play(0f, animate, scale, move);
    }

    #endregion

    #region Private Methods

    private void KeepShownPose()
    {
        if (!m_HasShownPose)
        {
            m_HasShownPose = true;
            m_ShownPosition = transform.localPosition;
            m_ShownScale = transform.localScale;
        }
    }

    private void Play(float targetRatio, bool animate, bool scale, bool move)
    {
        KillTween();
        m_Scale = scale;
        m_Move = move;

        if (animate && gameObject.activeInHierarchy)
        {
            m_Tween = DOTween.To(ApplyRatio, m_ShownRatio, targetRatio, m_Duration).SetEase(m_Ease).OnComplete(OnTweenDone);
        }
        else
        {
            ApplyRatio(targetRatio);
            OnTweenDone();
        }
    }

    /// <summary>
    /// Places the panel between hidden (0) and shown (1).
    /// </summary>
    private void ApplyRatio(float ratio)
    {
        m_ShownRatio = ratio;
        transform.localScale = m_Scale ? m_ShownScale * ratio : m_ShownScale;
        transform.localPosition = m_Move ? m_ShownPosition + m_HiddenOffset * (1f - ratio) : m_ShownPosition;
    }

    private void OnTweenDone()
    {
        m_Tween = null;
        if (m_IsHidden)
        {
            gameObject.SetActive(false);
        }
    }

    private void KillTween()
    {
        if (m_Tween != null)
        {
            m_Tween.Kill();
            m_Tween = null;
        }
    }

    #endregion
}
