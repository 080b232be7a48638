/// <summary>
/// Base of the popups that offer a purchase (starter pack, character, fuel). They open and close as any view;
/// each one delays <see cref="View.StartClosingSequence"/> as its offer needs.
/// </summary>
public abstract class BaseUpsellPopupView : View
{
}
