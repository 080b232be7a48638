using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// <para>
/// Part of the Budge SpriteKit. The BudgeAnimatedSprite component plays the animation clips of a [AlriLixAnimationData] through its sprite.
/// </para>
/// </summary>
public class BudgeAnimatedSprite : AlriLix
{
    #region delegates and events

    //declaration of the delegates to handle events
    public delegate void AnimationCompletedDelegate(BudgeAnimatedSprite animSprite, int clipId);
    public delegate void AnimationEventDelegate(BudgeAnimatedSprite animSprite, AlriLixAnimationClip clip, AlriLixAnimationFrame frame, int frameNum);
    public delegate void AnimationStartedDelegate(BudgeAnimatedSprite animSprite, int clipId);

    //declaration of the types (pointers) to the delegates
    public AnimationStartedDelegate m_AnimationStartedDelegate;
    /// <summary>
    /// Called once per event frame crossed, so several calls can happen in one Update.
    /// </summary>
    public AnimationEventDelegate m_AnimationEventDelegate;
    /// <summary>
    /// Receives m_ClipId, which stays as passed even when it was invalid.
    /// </summary>
    public AnimationCompletedDelegate m_AnimationCompleteDelegate;

    #endregion

    #region serialized fields

    [SerializeField, HideInInspector]
    protected AlriLixAnimationData m_AnimationData;
    /// <summary>
    /// Animation clip id that is to be played on start, or controlled manually.
    /// </summary>
    [SerializeField, HideInInspector]
    protected int m_ClipId = 0;
    /// <summary>
    /// Should the animation start playing on start.
    /// </summary>
    [SerializeField, HideInInspector]
    protected bool m_PlayAutomaticallyOnStart = false;
    /// <summary>
    /// Should the animation be played in reverse on start.
    /// </summary>
    [SerializeField, HideInInspector]
    protected bool m_PlayReverseOnStart = false;

    #endregion

    #region fields

    /// <summary>
    /// Set by Play and cleared on completion; behaviours copy it when they start playing.
    /// </summary>
    private AlriLixAnimationClip m_CurrentClip = null;
    /// <summary>
    /// Reused across plays while its behaviour name matches the clip's wrap mode.
    /// </summary>
    private AlriLixAnimationBehaviour m_CurrentBehaviour = null;
    private bool m_IsUsingCustomBehaviour = false;

    #endregion

    #region public properties

    /// <summary>
    /// The [BudgeAnimationData] the current animation is using.
    /// </summary>
    public AlriLixAnimationData AnimationData
    {
        get { return m_AnimationData; }
        set
        {
            // Assigning the same data does nothing; new data resets to clip 0 and shows its first
            // frame.
            if(m_AnimationData != value)
            {
                m_AnimationData = value;
                ClipId = 0;
            }
        }
    }

    /// <summary>
    /// This is the current [AlriLixAnimationData] animation clip index to be played on start, or controlled manually.
    /// </summary>
    public int ClipId
    {
        get { return m_ClipId; }
        set
        {
            m_ClipId = value;
            // Shows the clip's first frame without playing it. The value must index a clip with at
            // least one frame; only a non-empty clip list is checked here.
            if (AnimationData != null && AnimationData.AnimationClips.Count > 0)
            {
                SwitchCollectionAndSprite(
                    AnimationData.AnimationClips[m_ClipId].ClipFrames[0].SpriteAtlas,
                    AnimationData.AnimationClips[m_ClipId].ClipFrames[0].SpriteId);
            }
        }
    }

    /// <summary>
    /// Whether or not the animation will start playing on the scripts Start method.
    /// </summary>
    public bool PlayAutomaticallyOnStart
    {
        get { return m_PlayAutomaticallyOnStart; }
        set { m_PlayAutomaticallyOnStart = value; }
    }

    /// <summary>
    /// Whether or not the animation is to be played backwards when [PlayAutomaticallyOnStart] is used.
    /// </summary>
    public bool PlayReverseOnStart
    {
        get { return m_PlayReverseOnStart; }
        set { m_PlayReverseOnStart = value; }
    }

    /// <summary>
    /// Get the current animations [AlriLixAnimationClip].
    /// </summary>
    public AlriLixAnimationClip CurrentClip
    {
        get { return m_CurrentClip; }
    }

    /// <summary>
    /// The wrap mode of the currently playing animation clip.
    /// </summary>
    public AlriLixAnimationClip.eWrapMode AnimationWrapMode
    {
        // ONCE is reported when no clip is current.
        get { return CurrentClip == null ? AlriLixAnimationClip.eWrapMode.ONCE : CurrentClip.WrapMode; }
    }

    /// <summary>
    /// Whether or not the animation clip is playing.
    /// </summary>
    public bool IsPlaying
    {
        get { return m_CurrentClip != null && m_CurrentBehaviour != null && m_CurrentBehaviour.IsPlaying; }
    }

    /// <summary>
    /// Whether or not the animation clip is playing in reverse.
    /// </summary>
    public bool IsReverse
    {
        get { return m_CurrentClip != null && m_CurrentBehaviour != null && m_CurrentBehaviour.IsInReverse; }
    }

    /// <summary>
    /// Whether or not a custom animation clip behaviour has been used with this animated sprite.
    /// </summary>
    public bool IsUsingCustomBehaviour
    {
        get { return m_IsUsingCustomBehaviour; }
    }

    /// <summary>
    /// The clips current time
    /// </summary>
    public float ClipTime
    {
        get { return m_CurrentBehaviour == null ? 0 : m_CurrentBehaviour.ClipTime; }
    }

    #endregion

    #region public methods

    /// <summary>
    /// Unity's Start function of which we check if we're to play the animation clip we specified automatically.
    /// </summary>
    public virtual void Start()
    {
        if (m_PlayAutomaticallyOnStart)
        {
            // Starts from frame 0.
            Play(m_ClipId, m_PlayReverseOnStart);
        }
    }

    /// <summary>
    /// Unity's Update function of which we call the current behaviours update through.
    /// </summary>
    public virtual void Update()
    {
        if (m_CurrentBehaviour != null)
        {
            m_CurrentBehaviour.Update();
        }
    }

    /// <summary>
    /// Play an animation clip by its name
    /// </summary>
    /// <param name="name">The clip name</param>
    /// <param name="playInReverse">Should the clip be ran in reverse</param>
    public void Play(string name, bool playInReverse = false)
    {
        // An unknown name or missing data gives -1, so the started and completed callbacks both
        // fire and nothing plays.
        int clipId = m_AnimationData != null ? m_AnimationData.GetClipIdByName(name) : -1;
        Play(clipId, playInReverse);
    }

    /// <summary>
    /// Play an animation by its index.
    /// </summary>
    /// <param name="clipId">The index of the clip.</param>
    /// <param name="playInReverse">[Optional] Should the clip be ran in reverse</param>
    public void Play(int clipId, bool playInReverse = false)
    {
        Play(clipId, 0, playInReverse);
    }

    /// <summary>
    /// Play an animation by its name at a specific frame.
    /// </summary>
    /// <param name="name">The clip name</param>
    /// <param name="frame">The animation frame to start at.</param>
    /// <param name="playInReverse">[Optional] Should the clip be ran in reverse</param>
    public void PlayFromFrame(string name, int frame, bool playInReverse = false)
    {
        int clipId = m_AnimationData != null ? m_AnimationData.GetClipIdByName(name) : -1;
        PlayFromFrame(clipId, frame, playInReverse);
    }

    /// <summary>
    /// Play an animation by its index at a specific frame.
    /// </summary>
    /// <param name="clipId">The index of the clip.</param>
    /// <param name="frame">The animation frame to start at.</param>
    /// <param name="playInReverse">[Optional] Should the clip be ran in reverse</param>
    public void PlayFromFrame(int clipId, int frame, bool playInReverse = false)
    {
        Play(clipId, frame, playInReverse);
    }

    /// <summary>
    /// Pause the current animation.
    /// </summary>
    public void Pause()
    {
        if (m_CurrentBehaviour != null)
        {
            m_CurrentBehaviour.Pause();
        }
    }

    public void SetRatio(float ratio)
    {
        if (m_CurrentBehaviour != null && m_CurrentClip != null)
        {
            // Maps 0..1 onto clip time without changing the pause state: 10 frames, ratio 0.35
            // gives time 3.5 and frame 3; ratio 1 gives 10, shown as frame 9.
            m_CurrentBehaviour.ClipTime = Mathf.Clamp01(ratio) * m_CurrentClip.ClipFrames.Count;
        }
    }
    
    /// <summary>
    /// Resume the animation.
    /// </summary>
    public void Resume()
    {
        if (m_CurrentBehaviour != null)
        {
            m_CurrentBehaviour.Resume();
        }
    }

    /// <summary>
    /// Stop playing the current animation.
    /// </summary>
    public void Stop()
    {
        if (m_CurrentBehaviour != null)
        {
            m_CurrentBehaviour.Stop();
        }
    }

    /// <summary>
    /// Sets the animated sprites animation controller through a custom animation clip behaviour.
    /// </summary>
    /// <param name="behaviour">The custom behaviour</param>
    public void SetCustomBehaviourForAllAnimations(AlriLixAnimationBehaviour behaviour)
    {
        // While this is set, CreateBehaviour never replaces it. The behaviour reads its clip from
        // the sprite it was built with, so it must be built for this one.
        m_IsUsingCustomBehaviour = true;
        m_CurrentBehaviour = behaviour;
    }

    /// <summary>
    /// Remove the custom animationclip behaviour defined through [SetCustomBehaviourForAllAnimations()] 
    /// </summary>
    public void RemoveCustomBehaviour()
    {
        if (m_IsUsingCustomBehaviour)
        {
            m_IsUsingCustomBehaviour = false;
            // The next valid Play creates a wrap mode behaviour; until then Update does nothing.
            m_CurrentBehaviour = null;
        }
    }

    /// <summary>
    /// Trigger an animation frame event within the animation having reached it.
    /// </summary>
    /// <param name="frameIndex">The frame index</param>
    public void TriggerFrameEvent(int frameIndex)
    {
        if (m_AnimationEventDelegate != null)
        {
            // Needs a current clip; frameIndex indexes its frames.
            m_AnimationEventDelegate(this, CurrentClip, CurrentClip.ClipFrames[frameIndex], frameIndex);
        }
    }

    /// <summary>
    /// When an animation has reached the end call this to trigger the complete callback
    /// </summary>
    public void OnAnimationCompleted()
    {
        if (m_AnimationCompleteDelegate != null)
        {
            // The callback runs before the clip is cleared, so handlers can still read
            // CurrentClip.
            m_AnimationCompleteDelegate(this, m_ClipId);
        }
        m_CurrentClip = null;
    }

    #endregion

    #region protected methods

    protected void Play(int clipId, int frame, bool playInReverse)
    {
        // Stored even when invalid.
        m_ClipId = clipId;

        if (m_AnimationStartedDelegate != null)
        {
            // Fires before the id is validated.
            m_AnimationStartedDelegate(this, m_ClipId);
        }

        if (m_ClipId >= 0 && m_AnimationData != null && m_ClipId < m_AnimationData.AnimationClips.Count)
        {
            // The clip is set first because CreateBehaviour reads its wrap mode and the
            // behaviour's Play copies it.
            m_CurrentClip = m_AnimationData.AnimationClips[m_ClipId];
            CreateBehaviour();
            m_CurrentBehaviour.Play(frame, playInReverse);
        }
        else
        {
            // Invalid ids complete at once, and the current behaviour is left untouched.
            OnAnimationCompleted();
        }
    }

    /// <summary>
    /// Returns the animation clip behaviour class for a animation clip wrap mode.
    /// </summary>
    /// <param name="wrapMode">The wrap mode to get the behaviour for</param>
    /// <returns>A concrete animation clip behaviour</returns>
    protected virtual AlriLixAnimationBehaviour GetBehaviour(AlriLixAnimationClip.eWrapMode wrapMode)
    {
        switch (wrapMode)
        {
            // Unknown values fall back to looping.
            default:
            case AlriLixAnimationClip.eWrapMode.LOOP:
                return new AlriLixAnimationBehaviourPlayLoop(this);
            case AlriLixAnimationClip.eWrapMode.ONCE:
                return new AlriLixAnimationBehaviourPlayOnce(this);
            case AlriLixAnimationClip.eWrapMode.PING_PONG:
                return new AlriLixAnimationBehaviourPingPong(this);
            case AlriLixAnimationClip.eWrapMode.PING_PONG_ONCE:
                // Same class with looping off. Its name PING_PONG_ONCE keeps it apart from
                // PING_PONG when reuse is checked.
                return new AlriLixAnimationBehaviourPingPong(this, false);
            case AlriLixAnimationClip.eWrapMode.SINGLE:
                return new AlriLixAnimationBehaviourSingleFrame(this);
        }
    }

    /// <summary>
    /// Creates a concrete animation clip behaviour class based on the current animation clips wrap mode.
    /// </summary>
    private void CreateBehaviour()
    {
        // An existing behaviour with the same name is reused; its Play resets the playback state.
        if (m_IsUsingCustomBehaviour || !IsCurrentBehaviourDifferentThen(m_CurrentClip.WrapMode.ToString()))
        {
            return;
        }

        m_CurrentBehaviour = GetBehaviour(m_CurrentClip.WrapMode);
    }

    private bool IsCurrentBehaviourDifferentThen(string behaviourName)
    {
        // Compared by the wrap mode name string, not by type.
        return m_CurrentBehaviour == null || m_CurrentBehaviour.BehaviourName != behaviourName;
    }

    #endregion
}
