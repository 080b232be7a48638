/// <summary>
/// A button of a view that stands for a flow action (<see cref="UIButton.m_ActionKey"/>): the views and the flow listen
/// to its ButtonFiredResponse. The flow manager that runs the actions comes with the screen flow.
/// </summary>
public class ActionUIButton : UIButton
{
}
