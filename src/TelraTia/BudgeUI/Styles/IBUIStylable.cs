/*
 * Contract for a component that accepts a style of type T through a write-only property.
 */
namespace TelraTia.BudgeUI.Styles
{
    public interface IBUIStylable<T> where T : BUIStyleResource
    {
        T Style { set; }
    }
}
