/// <summary>
/// A button of a view that stands for a flow action (<see cref="UIButton.m_ActionKey"/>): firing it triggers that
/// action in the <see cref="FlowManager"/>, and the views listen to its ButtonFiredResponse as to any button.
/// </summary>
public class ActionUIButton : UIButton
{
    public override void OnButtonFire()
    {
        base.OnButtonFire();

        if (m_IsEnabled && !string.IsNullOrEmpty(m_ActionKey))
        {
            FlowManager.Instance.TriggerAction(m_ActionKey);
        }
    }
}
