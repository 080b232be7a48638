/// <summary>
/// The button index arrives as a string, so parse it before using it as a number.
/// </summary>
public interface INativePopupListener
{
	/// <summary>
	/// Button clicked event helper
	/// </summary>
	/// <param name="buttonIndex">Button index</param>
	void OnNativePopupCancel(string buttonIndex);
	
	/// <summary>
	/// Button clicked event helper
	/// </summary>
	/// <param name="buttonIndex">Button index</param>
	void OnNativePopupOtherButton(string buttonIndex);
}
