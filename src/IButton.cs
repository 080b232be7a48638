/// <summary>
/// Declares a button callback type and an interface for button down, up, fire and cancel.
/// </summary>
public delegate void UIButtonResponse();

public interface IButton
{
    bool OnButtonDown();
    
    void OnButtonUp();
    
    void OnButtonFire();

    void OnButtonCancel();
}
