using UnityEngine;

/// <summary>
/// A countdown ticked by hand: each <see cref="Update"/> takes the frame's scaled or unscaled time from it,
/// calls <see cref="m_OnUpdate"/> while it runs and <see cref="m_OnDone"/> once when it reaches zero.
/// </summary>
public class Timer
{
    public delegate void OnDone();
    public delegate void OnUpdate();

    public OnDone m_OnDone;
    public OnUpdate m_OnUpdate;

    private float m_Duration;
    private float m_TimeLeft;
    private bool m_UseScaledTime = true;
    private float m_LocalScale = 1f;
    private bool m_IsStarted;
    private bool m_IsPaused;
    private bool m_IsDone;

    public Timer()
    {
    }

    public Timer(float duration, bool useScaledTime)
    {
        m_Duration = duration;
        m_TimeLeft = duration;
        m_UseScaledTime = useScaledTime;
    }

    #region Properties

    /// <summary>
    /// Whether the timer is running (started, not stopped and not yet done).
    /// </summary>
    public bool IsStarted
    {
        get { return m_IsStarted; }
    }

    public bool IsDone
    {
        get { return m_IsDone; }
    }

    /// <summary>
    /// The part of the duration that has passed, from 0 to 1.
    /// </summary>
    public float Ratio
    {
        get { return m_Duration > 0f ? Mathf.Clamp01(TimeSpent / m_Duration) : (m_IsDone ? 1f : 0f); }
    }

    public float TimeLeft
    {
        get { return m_TimeLeft; }
    }

    public float TimeSpent
    {
        get { return m_Duration - m_TimeLeft; }
    }

    /// <summary>
    /// The duration the timer counts down from.
    /// </summary>
    public float StartTime
    {
        get { return m_Duration; }
        set
        {
            m_Duration = value;
            if (!m_IsStarted)
            {
                m_TimeLeft = value;
            }
        }
    }

    public bool UseScaledTime
    {
        set { m_UseScaledTime = value; }
    }

    /// <summary>
    /// A speed factor applied to the time taken each update.
    /// </summary>
    public float LocalScale
    {
        set { m_LocalScale = value; }
    }

    #endregion

    #region Control

    public void Start()
    {
        Start(m_Duration);
    }

    public void Start(float duration)
    {
        m_Duration = duration;
        m_TimeLeft = duration;
        m_IsStarted = true;
        m_IsPaused = false;
        m_IsDone = false;
    }

    public void Stop()
    {
        m_IsStarted = false;
        m_IsPaused = false;
    }

    public void Pause()
    {
        m_IsPaused = true;
    }

    public void Resume()
    {
        m_IsPaused = false;
    }

    public void Restart()
    {
        Start(m_Duration);
    }

    /// <summary>
    /// Stops the timer and puts the whole duration back.
    /// </summary>
    public void Reset()
    {
        Stop();
        m_IsDone = false;
        m_TimeLeft = m_Duration;
    }

    public void Update()
    {
        if (!m_IsStarted || m_IsPaused)
        {
            return;
        }

        m_TimeLeft -= (m_UseScaledTime ? Time.deltaTime : Time.unscaledDeltaTime) * m_LocalScale;

        if (m_TimeLeft <= 0f)
        {
            m_TimeLeft = 0f;
            m_IsStarted = false;
            m_IsDone = true;

            if (m_OnUpdate != null)
            {
                m_OnUpdate();
            }

            if (m_OnDone != null)
            {
                m_OnDone();
            }
        }
        else if (m_OnUpdate != null)
        {
            m_OnUpdate();
        }
    }

    #endregion
}
