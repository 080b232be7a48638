using UnityEngine;

/// <summary>
/// The base script to control playing animations through the Budge [BudgeAnimatedSprite]
/// </summary>
public abstract class AlriLixAnimationBehaviour
{
    /// <summary>
    /// Constructor for the base behaviour class.
    /// </summary>
    /// <param name="animatedSprite">The [BudgeAnimatedSprite] to play the animation through</param>
    /// <param name="behaviourName">The overriden animation type as a string</param>
    public AlriLixAnimationBehaviour(BudgeAnimatedSprite animatedSprite, string behaviourName)
    {
        m_AnimatedSprite = animatedSprite;
        m_BehaviourName = behaviourName;
    }

    #region protected fields

    protected BudgeAnimatedSprite m_AnimatedSprite;
    protected AlriLixAnimationClip m_CurrentClip;
    protected float m_ClipTime;
    /// <summary>
    /// -1 means no frame is shown yet, so the next SetFrame always switches sprite.
    /// </summary>
    protected int m_PreviousFrame = -1;
    /// <summary>
    /// Starts paused so Update does nothing until Play is called.
    /// </summary>
    protected bool m_IsPaused = true;
    protected bool m_IsReversed = false;
    protected string m_BehaviourName = string.Empty;

    #endregion

    #region public properties

    public bool IsPlaying
    {
        get { return !m_IsPaused; }
    }

    public bool IsInReverse
    {
        get { return m_IsReversed; }
    }

    public string BehaviourName
    {
        get { return m_BehaviourName; }
    }

    /// <summary>
    /// Allows to get / set the clip time (fps * time).
    /// </summary>
    public float ClipTime
    {
        get { return m_ClipTime; }
        // Only the displayed frame is truncated and clamped to the clip; the stored time keeps the
        // raw value. With 10 frames, 12.7 shows frame 9 and stores 12.7.
        set { if(m_CurrentClip != null) SetFrame((int)Mathf.Clamp(value, 0, m_CurrentClip.ClipFrames.Count - 1)); m_ClipTime = value; }
    }

    #endregion

    #region public methods

    /// <summary>
    /// Play the current behaviours animation clip.
    /// </summary>
    /// <param name="frame">The frame to start playing at</param>
    /// <param name="playInReverse">[Optional] Play the animation in reverse</param>
    public virtual void Play(int frame, bool playInReverse = false)
    {
        // The sprite sets its current clip before calling this, so the clip is read fresh on every
        // play.
        m_CurrentClip = m_AnimatedSprite.CurrentClip;
        // Set before SetFrame below, which reads IsGoingBackward to pick the event scan direction.
        m_IsReversed = playInReverse;
        if (frame < 0)
        {
            // A negative frame displays nothing now; the first Update picks the frame from time 0.
            m_ClipTime = 0;
            m_PreviousFrame = -1;
        }
        else
        {
            m_ClipTime = frame;
            // One step behind in the play direction, so SetFrame scans exactly this frame and
            // fires its event. Forward from 3 gives 2; reversed from 3 gives 4.
            m_PreviousFrame = playInReverse ? frame + 1 : frame - 1;
            SetFrame(frame);
        }
        m_IsPaused = false;
    }

    /// <summary>
    /// Pause the current behaviours animation clip.
    /// </summary>
    public void Pause()
    {
        m_IsPaused = true;
    }

    /// <summary>
    /// Resume the current behaviours animation clip if possible.
    /// </summary>
    public void Resume()
    {
        m_IsPaused = false;
    }

    /// <summary>
    /// Stop playing the current behaviours animation clip.
    /// </summary>
    public void Stop()
    {
        Pause();
        m_PreviousFrame = -1;
        m_CurrentClip = null;
    }

    /// <summary>
    /// To be called on the Mono.Update() function of the [BudgeAnimatedSprite] when playing an animation clip.
    /// </summary>
    public virtual void Update()
    {
        if (m_IsPaused || m_CurrentClip == null)
        {
            return;
        }

        // Clip time counts frames, not seconds: 0.05 s at 24 FPS adds 1.2.
        m_ClipTime += Time.deltaTime * m_CurrentClip.FPS;

        bool animCompleted;
        int nextFrame = GetNextFrame(out animCompleted);
        // The last frame is shown and its events fire before OnAnimationEnded, whose Stop clears
        // the clip that SetFrame needs.
        SetFrame(nextFrame);

        if (animCompleted)
        {
            OnAnimationEnded();
        }
    }

    #endregion

    #region protected methods

    /// <summary>
    /// For a specific behaviour subclass to calculate the next frame to play during the animation.
    /// </summary>
    /// <param name="animCompleted">Outputted bool that states whether or not the animation clip has completed.</param>
    /// <returns></returns>
    protected abstract int GetNextFrame(out bool animCompleted);

    /// <summary>
    /// Whether the frames are currently stepping backward.
    /// </summary>
    protected virtual bool IsGoingBackward
    {
        get { return m_IsReversed; }
    }

    /// <summary>
    /// Called every tick to set which frame we're actually displaying from the [BudgeAnimatedSprite], trigger any events that are on
    /// the current clip, and trigger the [BudgeAnimatedSprite] to refresh its mesh with the currently calculated mesh data from the sprite.
    /// </summary>
    /// <param name="nextFrame">The next frame to display</param>
    protected virtual void SetFrame(int nextFrame)
    {
        // Nothing happens while the truncated frame stays the same, so each frame reached fires
        // its event once.
        if (m_PreviousFrame != nextFrame)
        {
            m_AnimatedSprite.SwitchCollectionAndSprite(m_CurrentClip.ClipFrames[nextFrame].SpriteAtlas, m_CurrentClip.ClipFrames[nextFrame].SpriteId);

            // Forward without wrap: going from 2 to 5 checks frames 3, 4 and 5.
            int numFramesToCheckFor = nextFrame - m_PreviousFrame;
            int step = 1;
            //Because sometimes, we're skipping frames. We need to know if a event frame was in a skipped frame.
            if (IsGoingBackward)
            {
                // With no previous frame, going backward scans down from the last frame: 8 frames,
                // next 5 checks 7, 6 and 5.
                int previousFrame = m_PreviousFrame < 0 ? m_CurrentClip.ClipFrames.Count : m_PreviousFrame;
                numFramesToCheckFor = previousFrame - nextFrame;
                if (nextFrame > previousFrame)
                {
                    // Backward wrap past frame 0: 8 frames, going from 1 to 6 checks 0, 7 and 6.
                    numFramesToCheckFor = previousFrame + (m_CurrentClip.ClipFrames.Count - nextFrame);
                }
                step = -1;
            }
            else if (nextFrame < m_PreviousFrame)
            {
                // Forward wrap past the end: 8 frames, going from 6 to 1 checks 7, 0 and 1.
                numFramesToCheckFor = (m_CurrentClip.ClipFrames.Count - m_PreviousFrame) + nextFrame;
            }

            //Start at the next frame and step in the play direction until we have the number of frames we need to check for events
            int frameChecking = m_PreviousFrame + step;
            for (int i = 0; i < numFramesToCheckFor; i++)
            {
                // Wraps the scan at both ends of the clip.
                if (frameChecking >= m_CurrentClip.ClipFrames.Count)
                {
                    frameChecking = 0;
                }
                else if (frameChecking < 0)
                {
                    frameChecking = m_CurrentClip.ClipFrames.Count - 1;
                }
                if (m_CurrentClip.ClipFrames[frameChecking].TriggerEvent)
                {
                    m_AnimatedSprite.TriggerFrameEvent(frameChecking);
                }
                frameChecking += step;
            }
            m_PreviousFrame = nextFrame;
        }
    }

    /// <summary>
    /// Called when the current behaviours animation clip has reached its end.
    /// </summary>
    protected void OnAnimationEnded()
    {
        // Stopped before the sprite is told, so the behaviour is already paused with no clip when
        // the completion callback runs.
        Stop();
        m_AnimatedSprite.OnAnimationCompleted();
    }

    #endregion
}
