/// <summary>
/// The [AlriLixAnimationClip.eWrapMode.SINGLE] behaviour class
/// </summary>
public class AlriLixAnimationBehaviourSingleFrame : AlriLixAnimationBehaviour
{
    /// <summary>
    /// Constructor for the [AlriLixAnimationBehaviourSingleFrame] class.
    /// </summary>
    /// <param name="animatedSprite">The [BudgeAnimatedSprite] to play the animation through</param>
    public AlriLixAnimationBehaviourSingleFrame(BudgeAnimatedSprite animatedSprite) : base(animatedSprite, AlriLixAnimationClip.eWrapMode.SINGLE.ToString())
    { }

    /// <summary>
    /// For a specific behaviour subclass to calculate the next frame to play during the animation.
    /// </summary>
    /// <param name="animCompleted">Outputted bool that states whether or not the animation clip has completed.</param>
    /// <returns></returns>
    protected override int GetNextFrame(out bool animCompleted)
    {
        // Completes on the first Update after Play, leaving frame 0 displayed and the behaviour
        // stopped.
        animCompleted = true;

        return 0;
    }
}
