/// <summary>
/// The [AlriLixAnimationClip.eWrapMode.ONCE] behaviour class
/// </summary>
public class AlriLixAnimationBehaviourPlayOnce : AlriLixAnimationBehaviour
{
    /// <summary>
    /// Constructor for the [AlriLixAnimationBehaviourPlayOnce] class.
    /// </summary>
    /// <param name="animatedSprite">The [BudgeAnimatedSprite] to play the animation through</param>
    public AlriLixAnimationBehaviourPlayOnce(BudgeAnimatedSprite animatedSprite) : base(animatedSprite, AlriLixAnimationClip.eWrapMode.ONCE.ToString())
    { }

    /// <summary>
    /// For a specific behaviour subclass to calculate the next frame to play during the animation.
    /// </summary>
    /// <param name="animCompleted">Outputted bool that states whether or not the animation clip has completed.</param>
    /// <returns></returns>
    protected override int GetNextFrame(out bool animCompleted)
    {
        animCompleted = false;
        int concreteFrame = (int)m_ClipTime;

        if (m_IsReversed)
        {
            //Animation in reverse!
            concreteFrame = (m_CurrentClip.ClipFrames.Count - 1) - concreteFrame;
            // Reversed play completes as soon as frame 0 is reached: 8 frames, time 7.2 gives 0.
            if (concreteFrame <= 0)
            {
                animCompleted = true;
                concreteFrame = 0;
            }
        }
        else if (concreteFrame >= m_CurrentClip.ClipFrames.Count)
        {
            // Forward play completes once the time passes the end and holds the last frame: 8
            // frames, time 8.1 gives frame 7.
            concreteFrame = m_CurrentClip.ClipFrames.Count - 1;
            animCompleted = true;
        }

        return concreteFrame;
    }
}
