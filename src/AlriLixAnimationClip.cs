using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// The AlriLix Animation Data Clip class, stored and managed through a [AlriLixAnimationData] component
/// </summary>
[Serializable]
public class AlriLixAnimationClip
{
    #region const

    private const float DEFAULT_FPS = 24.0f;

    #endregion

    #region defines

    /// <summary>
    /// How the animation will behave once it has completed
    /// </summary>
    public enum eWrapMode
    {
        /// <summary>
        /// Play the animation and continuously replay it.
        /// </summary>
        LOOP,
        /// <summary>
        /// Play the animation once and stop on the last frame.
        /// </summary>
        ONCE,
        /// <summary>
        /// Play the animation in a forwards then backwards 'ping pong' direction, replaying the clip indefinitely.
        /// </summary>
        PING_PONG,
        /// <summary>
        /// Play the animation in a forwards then backwards 'ping pong' direction and stop on its first frame.
        /// </summary>
        PING_PONG_ONCE,
        /// <summary>
        /// Just display the first frame of the animation
        /// </summary>
        SINGLE,
    }

    #endregion

    #region serialized fields

    [SerializeField]
    private int m_LoopIndexStart = 0;
    /// <summary>
    /// Wrap mode names are used as behaviour names through ToString, so renaming a member changes
    /// which cached behaviour the sprite reuses.
    /// </summary>
    [SerializeField]
    private eWrapMode m_WrapMode = eWrapMode.LOOP;
    /// <summary>
    /// Behaviours index this list by frame number and read it live while playing.
    /// </summary>
    [SerializeField]
    private List<AlriLixAnimationFrame> m_ClipFrames = new List<AlriLixAnimationFrame>();
    /// <summary>
    /// Matched exactly by GetClipIdByName; with duplicate names the first clip wins.
    /// </summary>
    [SerializeField]
    private string m_ClipName = string.Empty;
    /// <summary>
    /// Multiplies deltaTime to advance clip time; zero never advances it, and ClipLength divides by
    /// it.
    /// </summary>
    [SerializeField]
    private float m_FPS = DEFAULT_FPS;
    [SerializeField]
    private int m_NumberOfFrameToIncrementBy = 1;

    #endregion

    #region public properties

    /// <summary>
    /// The unique name of the animation clip.
    /// </summary>
    public string ClipName
    {
        get { return m_ClipName; }
        set { m_ClipName = value; }
    }

    /// <summary>
    /// The FPS to play the animation at - by default this is 24
    /// </summary>
    public float FPS
    {
        get { return m_FPS; }
        set { m_FPS = value; }
    }

    public int LoopIndexStart
    {
        get { return m_LoopIndexStart; }
        set { m_LoopIndexStart = value; }
    }

    /// <summary>
    /// The number of frames to keep before incrementing to the next frame.
    /// </summary>
    public int NumberOfFrameToIncrementBy
    {
        get { return m_NumberOfFrameToIncrementBy; }
        set { m_NumberOfFrameToIncrementBy = value; }
    }

    /// <summary>
    /// Get the animation clips frames.
    /// These are [AlriLixAnimationFrame] data objects used to specify which sprite (from an atlas) to use at a specific frame.
    /// You can also setup events to be triggered for when these frames are reached through the animator.
    /// </summary>
    public List<AlriLixAnimationFrame> ClipFrames
    {
        get { return m_ClipFrames; }
    }

    /// <summary>
    /// The [eWrapMode] for how this clip should behave once reached, either looping, ping pong etc.
    /// </summary>
    public eWrapMode WrapMode
    {
        get { return m_WrapMode; }
        set { m_WrapMode = value; }
    }

    /// <summary>
    /// Get the clip length in seconds.
    /// </summary>
    public float ClipLength
    {
        // 12 frames at 24 FPS gives 0.5 seconds.
        get { return ClipFrames.Count / FPS; }
    }

    #endregion
}
