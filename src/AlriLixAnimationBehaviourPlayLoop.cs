/// <summary>
/// The [AlriLixAnimationClip.eWrapMode.LOOP] behaviour class
/// </summary>
public class AlriLixAnimationBehaviourPlayLoop : AlriLixAnimationBehaviour
{
    /// <summary>
    /// Constructor for the [AlriLixAnimationBehaviourPlayLoop] class.
    /// </summary>
    /// <param name="animatedSprite">The [BudgeAnimatedSprite] to play the animation through</param>
    public AlriLixAnimationBehaviourPlayLoop(BudgeAnimatedSprite animatedSprite) : base(animatedSprite, AlriLixAnimationClip.eWrapMode.LOOP.ToString())
    { }

    /// <summary>
    /// For a specific behaviour subclass to calculate the next frame to play during the animation.
    /// </summary>
    /// <param name="animCompleted">Outputted bool that states whether or not the animation clip has completed.</param>
    /// <returns></returns>
    protected override int GetNextFrame(out bool animCompleted)
    {
        animCompleted = false;

        // Never completes; the time wraps by modulo. 8 frames, time 10.4 gives frame 2, or 5
        // reversed. The clip needs at least one frame, since integer modulo by zero throws.
        int concreteFrame = (int)m_ClipTime % m_CurrentClip.ClipFrames.Count;
        if (m_IsReversed)
        {
            concreteFrame = (m_CurrentClip.ClipFrames.Count - 1) - concreteFrame;
        }

        return concreteFrame;
    }
}
