/*
 * Shows a countdown to the next fuel reward while the player's fuel is below inventory capacity,
 * and hides itself once fuel reaches capacity. Start subscribes to fuel changes and makes a first
 * show-or-hide decision; each later fuel change notifies the fuel observer and decides again. Each
 * unpaused frame, Update reads the speed from the observer, picks the clock animation, counts the
 * displayed time down and asks the observer to update the fuel reward. Application pause or loss
 * of focus records when the pause began, and on resume the paused seconds are subtracted in one
 * step on the next frame.
 */
using System;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.FTUX;
using TelraTia.BBDrift.WorldWideEvents;
using TelraTia.BudgeAnimations;
using TelraTia.VirtualCurrencies;
using TMPro;
using UnityEngine;

/// <summary>
/// View Class for the UI Fuel Timer Toast
///Controls automatic refill timer and faster refill
/// </summary>

public class FuelTimerUI : MonoBehaviour
{
    private const string CLOCK_NORMAL_ANIMATION_NAME = "Normal";
    private const string CLOCK_FASTER_ANIMATION_NAME = "Boosted";
    /// <summary>
    /// Seconds left on the display; it is reseeded from the fuel observer when the timer starts or
    /// the count reaches zero.
    /// </summary>
    private float m_CurrentTime;
    private float m_COOLDOWN_TIME = 0;
    /// <summary>
    /// Seconds spent paused, set on resume, used once by UpdateTimerDislay and then reset to 0.
    /// </summary>
    private float m_TotalPauseTime = 0;
    /// <summary>
    /// Multiplier on unscaled frame time, so a faster refill counts down faster; it is reset to 1
    /// when the timer stops.
    /// </summary>
    private float m_Speed = 1f;

    [SerializeField] private TextMeshPro m_FuelTimerText;
    [SerializeField] private BudgeAnimator m_TimerClock;
    private DateTime m_PauseStartTime = new DateTime();

    private bool m_IsPaused = false;
    /// <summary>
    /// Tracks whether the timer is shown, so StartUITimer and StopUITimer only act when the state
    /// actually changes.
    /// </summary>
    private bool m_IsActive = false;

    private void Start()
    {
        // Seeded from the object's own active state so that the first PlayOrStopTimer call does
        // not redo a show or hide that is already in place.
        m_IsActive = gameObject.activeSelf;
        PlayerFunds.AddValueChanged<Fuel>(OnFuelValueChanged);
        // Needed here because OnFuelValueChanged only fires on later changes to fuel.
        PlayOrStopTimer();
    }

    private void OnDestroy()
    {
        PlayerFunds.RemoveValueChanged<Fuel>(OnFuelValueChanged);
    }

    private void Update()
    {
        // Frames are skipped while paused; the lost time is applied as one lump through
        // m_TotalPauseTime after resume.
        if (!m_IsPaused)
        {
            SetTimerSpeed();
            AdjustClockVisuals();
            UpdateTimerDislay();

            FuelDataManager.Instance.FuelObserver.UpdateFuelReward();
        }
    }

    private void OnApplicationPause(bool isPaused)
    {
        // Acts only on a real change, so a repeated pause signal does not overwrite
        // m_PauseStartTime.
        if (m_IsPaused != isPaused)
        {
            OnPaused(isPaused);
        }
    }

    private void OnApplicationFocus(bool isFocused)
    {
        // Focus is the reverse of pause: losing focus while running pauses, and gaining focus
        // while paused resumes.
        if (m_IsPaused == isFocused)
        {
            OnPaused(!isFocused);
        }
    }

    public void SetTimerSpeed()
    {
        m_Speed = FuelDataManager.Instance.FuelObserver.GetTimerSpeed();
    }

    private void OnPaused(bool isPaused)
    {
        m_IsPaused = isPaused;
        if (m_IsPaused)
        {
            m_PauseStartTime = DateTime.Now;
        }
        else
        {
            // Assigned rather than added, so only the most recent pause is counted;
            // UpdateTimerDislay subtracts it on the next unpaused frame.
            m_TotalPauseTime = FuelDataManager.Instance.FuelObserver.GetElapsedTimeInSeconds(m_PauseStartTime, DateTime.Now);
        }
    }

    private void UpdateTimerDislay()
    {
        // Example: after a 30 s pause this frame subtracts 30; otherwise, at speed 2 with a 0.016
        // s frame, it subtracts 0.032.
        var decrementValue = m_TotalPauseTime > 0 ? m_TotalPauseTime : Time.unscaledDeltaTime * m_Speed;
        m_CurrentTime -= decrementValue;
        // When the count runs out, including when a long pause overshoots it, the remaining time
        // is read again from the observer instead of showing a negative value.
        if (m_CurrentTime <= 0)
        {
            m_CurrentTime = FuelDataManager.Instance.FuelObserver.GetRemaingTimeToRewardInSeconds();
        }

        m_FuelTimerText.text = EventManager.FormatTime(m_CurrentTime);
        m_TotalPauseTime = 0;
    }

    private bool ShouldStartTimer()
    {
        // Strictly below capacity; at or above capacity the timer is hidden.
        return PlayerFunds.GetAmount<Fuel>() < FuelDataManager.Instance.FuelConfig.ActiveConfig.InventoryCapacity;
    }

    private void OnFuelValueChanged(IFunds obj)
    {
        FuelDataManager.Instance.FuelObserver.OnFuelFundsChanged();
        PlayOrStopTimer();
    }

    private void PlayOrStopTimer()
    {
        if (ShouldStartTimer())
        {
            StartUITimer();
        }
        else
        {
            StopUITimer();
        }
    }

    private void StartUITimer()
    {
        // The guard keeps repeated fuel changes from resetting a countdown that is already
        // running.
        if (!m_IsActive)
        {
            m_IsActive = true;
            gameObject.SetActive(true);
            // Seeded from the observer because no time was counted while the object was hidden.
            m_CurrentTime = FuelDataManager.Instance.FuelObserver.GetRemaingTimeToRewardInSeconds();
            SetTimerSpeed();
        }
    }

    private void StopUITimer()
    {
        if (m_IsActive)
        {
            m_IsActive = false;
            gameObject.SetActive(false);
            m_Speed = 1f;
        }
    }

    private void AdjustClockVisuals()
    {
        if (m_TimerClock != null)
        {

            // Built every frame but only used when the wanted animation is not already playing; it
            // makes the clock loop.
            var hashtable = new System.Collections.Hashtable();
            hashtable.Add(BudgeAnimator.eAnimationParameters.WRAP_MODE, WrapMode.Loop);

            if(FuelDataManager.Instance.FuelObserver.IsFasterRefillActive)
            {
                // The IsPlaying check stops the looping animation from being restarted every
                // frame.
                if(!m_TimerClock.IsPlaying(CLOCK_FASTER_ANIMATION_NAME))
                {
                    m_TimerClock.Play(CLOCK_FASTER_ANIMATION_NAME, hashtable);
                }
            }
            else
            {
                if(!m_TimerClock.IsPlaying(CLOCK_NORMAL_ANIMATION_NAME))
                {
                    m_TimerClock.Play(CLOCK_NORMAL_ANIMATION_NAME, hashtable);
                }
            }
        }
    }
}
