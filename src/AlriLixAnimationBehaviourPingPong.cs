/// <summary>
/// The [AlriLixAnimationClip.eWrapMode.PING_PONG] behaviour class
/// </summary>
public class AlriLixAnimationBehaviourPingPong : AlriLixAnimationBehaviour
{
    /// <summary>
    /// Set after the first turn; a non-looping clip completes at the end of the pass after it.
    /// </summary>
    private bool m_HasChangedDirection = false;
    private bool m_IsGoingForward = true;
    private bool m_Looping = false;

    /// <summary>
    /// Constructor for the [AlriLixAnimationBehaviourPingPong] class.
    /// </summary>
    /// <param name="animatedSprite">The [BudgeAnimatedSprite] to play the animation through</param>
    /// <param name="loop">Set to true to return to start of the current behaviours animation clip, otherwise set to off and have the
    /// animation play once</param>
    public AlriLixAnimationBehaviourPingPong(BudgeAnimatedSprite animatedSprite, bool loop = true) : 
        base(animatedSprite, loop ? AlriLixAnimationClip.eWrapMode.PING_PONG.ToString() : AlriLixAnimationClip.eWrapMode.PING_PONG_ONCE.ToString())
    {
        m_Looping = loop;
    }

    /// <summary>
    /// Play the current behaviours animation clip.
    /// </summary>
    /// <param name="frame">The frame to start playing at</param>
    /// <param name="playInReverse">[Optional] Play the animation in reverse</param>
    public override void Play(int frame, bool playInReverse)
    {
        m_IsGoingForward = !playInReverse;
        // Direction is reset before base.Play, whose SetFrame reads IsGoingBackward.
        m_HasChangedDirection = false;
        base.Play(frame, playInReverse);
    }

    protected override bool IsGoingBackward
    {
        // Follows the current bounce direction, not the reverse flag given to Play.
        get { return !m_IsGoingForward; }
    }

    /// <summary>
    /// For a specific behaviour subclass to calculate the next frame to play during the animation.
    /// </summary>
    /// <param name="animCompleted">Outputted bool that states whether or not the animation clip has completed.</param>
    /// <returns></returns>
    protected override int GetNextFrame(out bool animCompleted)
    {
        animCompleted = false;

        int clipFramesCount = m_CurrentClip.ClipFrames.Count;
        if (m_ClipTime > clipFramesCount)
        {
            m_IsGoingForward = !m_IsGoingForward;

            // The time is left past the end. With 8 frames and time 8.3, a once clip that started
            // forward ends on frame 0.
            if (!m_Looping && m_HasChangedDirection)
            {
                animCompleted = true;
            }
            else
            {
                // Carries the overshoot into the new pass, minus one so the turning frame is not
                // shown twice: 8 frames, time 8.3 becomes 1.3, which shows frame 6 going back.
                m_ClipTime = m_ClipTime - clipFramesCount + 1;
            }

            m_HasChangedDirection = true;
        }

        int concreteFrame = (int)m_ClipTime % clipFramesCount;
        if (!m_IsGoingForward)
        {
            // Mirrors the index when going backward.
            concreteFrame = (clipFramesCount - 1) - concreteFrame;
        }

        return concreteFrame;
    }
}
