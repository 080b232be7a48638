/*
 * Shows a warning popup while the touch point lies outside the player's allowed bounds, and moves
 * it through intro, idle and outro timelines. Update checks the touch position each frame: leaving
 * the bounds starts the intro, returning starts the outro, and otherwise EvaluateCurrentDirector
 * advances the state when a finished flag turns true. The two has-played flags make each
 * transition fire once per cycle, and Reset clears them when the outro ends. Pause lets outside
 * code hold or resume whichever timeline is current.
 */
using UnityEngine;
using UnityEngine.Playables;

using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameScene;


public class FingerWarningPopup : MonoBehaviour
{
    /// <summary>
    /// Fraction of the GUI camera's pixel height above which the popup is pulled down to mid-screen
    /// when the intro starts.
    /// </summary>
    private const float SAFE_SCREEN_PERCENTAGE = 0.6f;

    [SerializeField]
    protected PlayableDirector m_IntroDirector;
    [SerializeField]
    protected PlayableDirector m_OutroDirector;
    [SerializeField]
    protected PlayableDirector m_IdleDirector;

    [SerializeField]
    protected ViewportTouchHandler m_TouchHandler;
    [SerializeField]
    protected PlayerMovementController m_PlayerMovementController;
    [SerializeField]
    protected PlayerCar m_PlayerCar;
    [SerializeField]
    protected float m_WarningToCarDistanceOffset = 20.0f;

    /// <summary>
    /// The finished flags are only acted on when they change from false to true, judged against the
    /// matching last-frame copy, so each must drop back to false before it can trigger again.
    /// </summary>
    [SerializeField]
    protected bool m_IntroFinished;
    [SerializeField]
    protected bool m_OutroFinished;
    [SerializeField]
    protected bool m_IdleFinished;

    private bool m_IntroFinishedLastFrame;
    private bool m_IdleFinishedLastFrame;
    private bool m_OutroFinishedLastFrame;

    protected bool m_HasPlayedIntro = false;
    protected bool m_HasPlayedOutro = false;

    protected eFingureWarningStates m_CurrentWarningState = eFingureWarningStates.NONE;


    protected void Update()
    {
        // With no touch position nothing runs, so state changes and finished-flag checks wait for
        // the next touched frame. Because the checks form an else-if chain, a sequence is not
        // evaluated on the frame it starts.
        if (m_TouchHandler.CurrentViewportPosition != null)
        {
            if (!m_PlayerMovementController.IsPlayerWithinBounds(m_TouchHandler.CurrentViewportPosition.Value) && !m_HasPlayedIntro)
            {
                BeginIntroSequence();
            }
            else if (m_PlayerMovementController.IsPlayerWithinBounds(m_TouchHandler.CurrentViewportPosition.Value) && !m_HasPlayedOutro && m_HasPlayedIntro)
            {
                BeginOutroSequence();
            }
            else if (m_CurrentWarningState != eFingureWarningStates.NONE)
            {
                EvaluateCurrentDirector();
            }
        }
    }

    /// <summary>
    /// Does nothing in NONE; otherwise it stops every timeline and clears all flags so the next
    /// exit from bounds can start the intro again.
    /// </summary>
    public void Reset()
    {
        if (m_CurrentWarningState != eFingureWarningStates.NONE)
        {
            StopAllDirectors();
            m_CurrentWarningState = eFingureWarningStates.NONE;
            m_HasPlayedOutro = false;
            m_HasPlayedIntro = false;
            m_IntroFinished = false;
            m_IntroFinishedLastFrame = false;
            m_OutroFinished = false;
            m_OutroFinishedLastFrame = false;
            m_IdleFinished = false;
            m_IdleFinishedLastFrame = false;
        }
    }

    /// <summary>
    /// Passing true pauses and false plays the timeline for the current state; in NONE every
    /// timeline is left untouched.
    /// </summary>
    public void Pause(bool state)
    {
        switch (m_CurrentWarningState)
        {
            case eFingureWarningStates.INTRO:
                if(!state)
                {
                    m_IntroDirector.Play();
                }
                else
                {
                    m_IntroDirector.Pause();
                }
                break;
            case eFingureWarningStates.IDLE:
                if (!state)
                {
                    m_IdleDirector.Play();
                }
                else
                {
                    m_IdleDirector.Pause();
                }
                break;
            case eFingureWarningStates.OUTRO:
                if (!state)
                {
                    m_OutroDirector.Play();
                }
                else
                {
                    m_OutroDirector.Pause();
                }
                break;
        }
    }

    protected void BeginIntroSequence()
    {
        // Going from outro back to intro starts the intro at the outro's current time; the time is
        // copied before StopAllDirectors runs.
        if (m_CurrentWarningState == eFingureWarningStates.OUTRO)
        {
            m_IntroDirector.time = m_OutroDirector.time;
        }

        Camera mainCamera = CameraManager.Instance.MainCamera;
        Camera guiCamera = CameraManager.Instance.GUICamera;
        Vector3 playerCarScreenPosition = mainCamera.WorldToScreenPoint(m_PlayerCar.transform.position);

        // Example: with pixelHeight 1000, a car at y 700 exceeds 600, so y becomes 500 (integer
        // division); at y 550 the car's height is kept.
        if(playerCarScreenPosition.y > guiCamera.pixelHeight * SAFE_SCREEN_PERCENTAGE)
        {
            playerCarScreenPosition.y = guiCamera.pixelHeight / 2;
        }

        Vector3 newWarningPosition = guiCamera.ScreenToWorldPoint(playerCarScreenPosition);
        // Only the height comes from the car, raised by the offset; x and z stay those of the
        // popup.
        newWarningPosition.x = transform.position.x;
        newWarningPosition.y += m_WarningToCarDistanceOffset;
        newWarningPosition.z = transform.position.z;

        transform.position = newWarningPosition;

        StopAllDirectors();
        m_HasPlayedIntro = true;

        m_CurrentWarningState = eFingureWarningStates.INTRO;
        m_IntroDirector.Play();
    }

    protected void BeginOutroSequence()
    {
        // Mirror of the intro case: the outro continues from the intro's current time.
        if (m_CurrentWarningState == eFingureWarningStates.INTRO)
        {
            m_OutroDirector.time = m_IntroDirector.time;
        }

        StopAllDirectors();
        m_HasPlayedOutro = true;

        m_CurrentWarningState = eFingureWarningStates.OUTRO;
        m_OutroDirector.Play();
    }

    protected void EvaluateCurrentDirector()
    {
        switch(m_CurrentWarningState)
        {
            case eFingureWarningStates.INTRO:
                // When the intro finishes, the state moves to IDLE and m_HasPlayedOutro is
                // cleared, so a later return to bounds can start the outro again.
                if (m_IntroFinished && m_IntroFinishedLastFrame == false)
                {
                    m_CurrentWarningState = eFingureWarningStates.IDLE;
                    m_IntroDirector.Stop();
                    m_IdleDirector.Play();
                    m_HasPlayedOutro = false;
                }

                m_IntroFinishedLastFrame = m_IntroFinished;
                break;
            case eFingureWarningStates.IDLE:
                // Each new finish of the idle timeline plays it again, looping it until the outro
                // starts.
                if (m_IdleFinished && m_IdleFinishedLastFrame == false)
                {
                    m_IdleDirector.Play();
                }

                m_IdleFinishedLastFrame = m_IdleFinished;
                break;
            case eFingureWarningStates.OUTRO:
                if (m_OutroFinished && m_OutroFinishedLastFrame == false)
                {
                    // Reset sets the state to NONE and clears the flags, so the next line stores
                    // false.
                    Reset();
                }

                m_OutroFinishedLastFrame = m_OutroFinished;
                break;
        }
    }

    protected void StopAllDirectors()
    {
        m_IntroDirector.Stop();
        m_OutroDirector.Stop();
        m_IdleDirector.Stop();
    }

    /// <summary>
    /// NONE is the resting state, in which Update does no evaluation.
    /// </summary>
    protected enum eFingureWarningStates
    {
        INTRO,
        OUTRO,
        IDLE,
        NONE
    }
}
