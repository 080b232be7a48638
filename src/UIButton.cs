using UnityEngine;

/// <summary>
/// The game's button: a collider that touches reach as an <see cref="ITouchable"/>. A touch that begins on it presses
/// it (ButtonDownResponse); the end of that touch releases it (ButtonUpResponse) and fires it (ButtonFiredResponse).
/// A disabled button does not press or fire, an inactive one takes no touch, and a cancelled press is released
/// without firing.
/// </summary>
public class UIButton : MonoBehaviour, IButton, ITouchable
{
    #region Variables

    public bool m_IsEnabled = true;

    /// <summary>
    /// The flow action this button stands for.
    /// </summary>
    public string m_ActionKey;

    private bool m_IsActive = true;
    private bool m_IsPressed;

    #endregion

    #region Events

    public event UIButtonResponse ButtonFiredResponse;
    public event UIButtonResponse ButtonDownResponse;
    public event UIButtonResponse ButtonUpResponse;

    #endregion

    #region Public Methods

    public void SetEnabled(bool isEnabled)
    {
        m_IsEnabled = isEnabled;
    }

    /// <summary>
    /// Lets the button take touches or not; it stays visible.
    /// </summary>
    public void SetActive(bool isActive)
    {
        m_IsActive = isActive;

        Collider buttonCollider = GetComponent<Collider>();
        if (buttonCollider != null)
        {
            buttonCollider.enabled = isActive;
        }
    }

    /// <summary>
    /// Ends the current press, if any, without firing.
    /// </summary>
    public void CancelButton()
    {
        OnButtonCancel();
    }

    #endregion

    #region IButton

    public virtual bool OnButtonDown()
    {
        if (!m_IsEnabled || !m_IsActive)
        {
            return false;
        }

        m_IsPressed = true;
        if (ButtonDownResponse != null)
        {
            ButtonDownResponse();
        }

        return true;
    }

    public virtual void OnButtonUp()
    {
        if (!m_IsPressed)
        {
            return;
        }

        m_IsPressed = false;
        if (ButtonUpResponse != null)
        {
            ButtonUpResponse();
        }
    }

    public virtual void OnButtonFire()
    {
        if (m_IsEnabled && ButtonFiredResponse != null)
        {
            ButtonFiredResponse();
        }
    }

    public virtual void OnButtonCancel()
    {
        OnButtonUp();
    }

    #endregion

    #region ITouchable

    public bool OnTouchBegan(TouchEvent evt)
    {
        return OnButtonDown();
    }

    public void OnTouchMoved(TouchEvent evt)
    {
    }

    public void OnTouchEnded(TouchEvent evt)
    {
        if (m_IsPressed)
        {
            OnButtonUp();
            OnButtonFire();
        }
    }

    #endregion
}
