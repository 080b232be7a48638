/*
 * Runs the menu navigation bar and its currency counters: it shows and hides them with Timeline
 * animations, disables the button of the current view, and shows badges for completed missions and
 * available boosts. Show and Hide stop the opposite animation and first fire any callback left
 * pending from the opposite direction. They then store a completion callback that a BBDriftTimer
 * fires after the animation's remaining time; Update ticks these timers. Before each change the
 * code keeps the previous visibility and z position so ResetToPreviousState can put them back.
 * Soft and hard currency changes refresh the boosts badge, and telemetry handlers are attached to
 * three buttons in Awake and removed in OnDestroy.
 */
using System;
using System.Linq;
using TelraTia.BBDrift;
using TelraTia.BBDrift.BossLeaderboard;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.FTUX;
using TelraTia.BBDrift.WorldWideEvents;
using TelraTia.VirtualCurrencies;
using UnityEngine;
using UnityEngine.Playables;

public class NavBarUI : MonoBehaviour
{
    public enum eNavbarItem { NONE, CHARACTER_SELECT, STORE, MISSIONS, EVENTS, BOSSES }

    private const float SCENE_DEPTH_OFFSET = -50f;       //How much closer to the camera, in the z direction, the nav bar and currency counters will be.

    [SerializeField] private UIButton m_CharacterSelect;
    [SerializeField] private UIButton m_LeaderBoard;
    [SerializeField] private UIButton m_Store;
    [SerializeField] private UIButton m_Missions;
    [SerializeField] private UIButton m_Boosts;

    [SerializeField] private NotificationHint m_MissionNotification;
    [SerializeField] private NotificationHint m_BoostsNotification;
    /// <summary>
    /// The buttons enabled, disabled and activated as a group; the single-button fields above are
    /// compared against these entries.
    /// </summary>
    [SerializeField] private UIButton[] m_Buttons;

    [SerializeField] private UIAudioController m_UIAudioController;

    [Header("Timelines")]
    [SerializeField] private PlayableDirector m_ShowNavBarAnimation;
    [SerializeField] private PlayableDirector m_HideNavBarAnimation;
    [SerializeField] private PlayableDirector m_ShowCurrencyCountersAnimation;
    [SerializeField] private PlayableDirector m_HideCurrencyCountersAnimation;

    [Header("Currency Counters")]
    [SerializeField] private FuelCounter m_FuelCounter;
    [SerializeField] private SoftCurrencyCounter m_SoftCurrencyCounter;
    [SerializeField] private HardCurrencyCounter m_HardCurrencyCounter;
    [SerializeField] private FuelTimerUI m_FuelTimerUI;

    private Action m_OnBoostUpgradeDone;
    /// <summary>
    /// Pending completion callbacks, one per element and direction. They gather with += and
    /// DoCallback clears each one as it fires, either from its timer or when the opposite animation
    /// starts.
    /// </summary>
    private Action m_NavBarShown;
    private Action m_NavBarHidden;
    private Action m_CurrencyCounterShown;
    private Action m_CurrencyCounterHidden;

    /// <summary>
    /// One timer for each element, shared by its show and hide callbacks; when the timer finishes
    /// it fires whichever of the two is pending.
    /// </summary>
    private BBDriftTimer m_NavBarCallbackTimer = new BBDriftTimer(0f, false);
    private BBDriftTimer m_CurrencyCounterCallbackTimer = new BBDriftTimer(0f, false);

    /// <summary>
    /// Visibility before the last Show or Hide, used by ResetToPreviousState.
    /// </summary>
    private bool m_PreviousNavBarVisibility = true;
    private bool m_PreviousCountersVisibility = true;

    //This is a cache that retains the view's previous depth value, used to restore the position in ResetToPreviousState.
    private Vector3? m_PreviousDepth = null;

    /// <summary>
    /// Button of the current view; it stays disabled, and while it is the boosts button the boosts
    /// badge is hidden.
    /// </summary>
    private UIButton m_CurrentSelectedButton;

    public UIAudioController UIAudioController { get { return m_UIAudioController; } }
    public UIButton MissionButton { get { return m_Missions; } }
    public UIButton CharacterSelectButton { get { return m_CharacterSelect; } }

    /// <summary>
    /// Is the nav bar currently visible?
    /// </summary>
    public bool IsNavBarVisible { get; private set; }

    /// <summary>
    /// Are the currency counters currently visible?
    /// </summary>
    public bool IsCountersVisible { get; private set; }

    /// <summary>
    /// The fuel currency counter
    /// </summary>
    public FuelCounter FuelCounter { get { return m_FuelCounter; } }

    /// <summary>
    /// The soft currency counter
    /// </summary>
    public SoftCurrencyCounter SoftCurrencyCounter { get { return m_SoftCurrencyCounter; } }

    /// <summary>
    /// The hard currency counter
    /// </summary>
    public HardCurrencyCounter HardCurrencyCounter { get { return m_HardCurrencyCounter; } }

    /// <summary>
    /// The UI element that displays the fuel regeneration timer.
    /// </summary>
    public FuelTimerUI FuelTimerUI { get { return m_FuelTimerUI; } }

    /// <summary>
    /// Should the menu music start playing once the nav bar awakes? Default value is true.
    /// </summary>
    public bool PlayMenuMusicOnStart { get; set; }

    #region Unity Methods

    void Awake()
    {
        if (m_MissionNotification != null)
        {
            // true hides the badge at once, the same flag HideMissionNotifications forwards as
            // immediate.
            m_MissionNotification.HideNotificationHint(true);
        }

        m_UIAudioController.Init();
        // Set in Awake, which runs before Start, so other code can clear it in between to stop the
        // menu music from starting.
        PlayMenuMusicOnStart = true;

        RegisterFundsCallbacks();

        m_NavBarCallbackTimer.m_OnDone = OnNavBarTimerDone;
        m_CurrencyCounterCallbackTimer.m_OnDone = OnCurrencyCounterTimerDone;

        //Stop these now in case any of them are "left over" from the editor serialization.
        m_ShowNavBarAnimation.Stop();
        m_HideNavBarAnimation.Stop();
        m_ShowCurrencyCountersAnimation.Stop();
        m_HideCurrencyCountersAnimation.Stop();

        InitializeTelemetryCalls();
    }

    void Start()
    {
        if (PlayMenuMusicOnStart)
        {
            m_UIAudioController.PlayMenuMusic();
        }
    }

    void OnDestroy()
    {
        UnregisterFundsCallbacks();
        ClearTelemetryCalls();
    }

    void Update()
    {
        m_NavBarCallbackTimer.Update();
        m_CurrencyCounterCallbackTimer.Update();
    }

    #endregion

    #region Public Methods

    public void UpdateButtonStates()
    {
        // If the view matches none of the types below, the button selected earlier is kept;
        // EventsView clears the selection so every button is enabled.
        View view = FlowManager.Instance.CurrentView;
        if (view is CustomStoreView)
        {
            m_CurrentSelectedButton = m_Store;
        }
        else if (view is CharacterSelectView)
        {
            m_CurrentSelectedButton = m_CharacterSelect;
        }
        else if (view is BossLeaderboardView)
        {
            m_CurrentSelectedButton = m_LeaderBoard;
        }
        else if (view is MissionsView)
        {
            m_CurrentSelectedButton = m_Missions;
        }
        else if (view is EventsView)
        {
            m_CurrentSelectedButton = null;
        }
        else if (view is BoostsView)
        {
            m_CurrentSelectedButton = m_Boosts;
        }

        foreach (var button in m_Buttons)
        {
            // The button of the current view is disabled and all the others are enabled.
            if (m_CurrentSelectedButton != null && button == m_CurrentSelectedButton)
            {
                m_CurrentSelectedButton.SetEnabled(false);
            }
            else
            {
                button.SetEnabled(true);
            }
        }

        RefreshMissionsNotification();
        RefreshBoostsNotification();
    }

    /// <summary>
    /// Shows the nav bar, allowing the user to switch between views.
    /// </summary>
    /// <param name="onShown">A callback to call when the nav bar is completely shown.</param>
    /// <param name="showCurrencyCounter">Use this to determine whether the nav bar's currency counters will show along with the nav bar.</param>
    public void Show(Action onShown = null, bool showCurrencyCounter = true, bool immediate = false)
    {
        SetButtonsActive(true);

        // Saved before the flag changes so ResetToPreviousState can go back one step.
        m_PreviousNavBarVisibility = IsNavBarVisible;
        IsNavBarVisible = true;
        SetSceneDepth();

        if (immediate)
        {
            //Scrub to the end of the animation to start in the proper position.
            m_ShowNavBarAnimation.initialTime = m_ShowNavBarAnimation.duration;
        }
        else
        {
            // Plays the show animation from its start.
            m_ShowNavBarAnimation.initialTime = 0f;
        }

        // A hide still in progress is cut short, so its pending callback fires now instead of
        // being lost.
        DoCallback(ref m_NavBarHidden);
        m_HideNavBarAnimation.Stop();

        // The animation starts one frame later; ShowVisuals checks IsNavBarVisible again, so a
        // Hide call in that frame cancels the show.
        DelayCall.ByOneFrame(() => ShowVisuals(onShown, showCurrencyCounter));
    }

    /// <summary>
    /// Hides the nav bar, disabling the user's ability to switch views through them.
    /// </summary>
    public void Hide(bool immediate = false, Action onHidden = null)
    {
        SetButtonsActive(false);

        m_PreviousNavBarVisibility = IsNavBarVisible;
        IsNavBarVisible = false;

        if (immediate)
        {
            //Scrub to the end of the animation to start in the proper position.
            m_HideNavBarAnimation.initialTime = m_HideNavBarAnimation.duration;
        }
        else
        {
            m_HideNavBarAnimation.initialTime = 0f;
        }

        // The mirror of Show: a show still in progress fires its pending callback before the hide
        // animation begins.
        DoCallback(ref m_NavBarShown);
        m_ShowNavBarAnimation.Stop();
        m_HideNavBarAnimation.Play();


        if (onHidden != null)
        {
            SetCallback(ref m_NavBarHidden, onHidden, m_NavBarCallbackTimer, m_HideNavBarAnimation);
        }
    }

    /// <summary>
    /// Shows the nav bar's currency counters.  The nav bar is hidden, currency counters are shown in a different position in the view.
    /// </summary>
    /// <param name="onShown">A callback to call when the currency counters are completely shown.</param>
    public void ShowCurrencyCounters(Action onShown = null, bool storeButtonsActive = true)
    {
        m_PreviousCountersVisibility = IsCountersVisible;
        IsCountersVisible = true;
        SetSceneDepth();

        DoCallback(ref m_CurrencyCounterHidden);
        m_HideCurrencyCountersAnimation.Stop();
        m_ShowCurrencyCountersAnimation.Play();

        if (onShown != null)
        {
            SetCallback(ref m_CurrencyCounterShown, onShown, m_CurrencyCounterCallbackTimer, m_ShowCurrencyCountersAnimation);
        }

        // Only affects the buy buttons on the counters, not the nav bar buttons.
        SetStoreButtonsActive(storeButtonsActive);
    }

    public void SetStoreButtonsActive(bool active)
    {
        FuelCounter.SetBuyButtonActive(active);
        SoftCurrencyCounter.SetBuyButtonActive(active);
        HardCurrencyCounter.SetBuyButtonActive(active);
    }

    public void ResetToPreviousState()
    {
        // Does nothing until SetSceneDepth has stored a depth at least once.
        if (m_PreviousDepth != null)
        {
            // Copied first because Show calls SetSceneDepth, which can overwrite m_PreviousDepth
            // and move the transform.
            var tempDepth = m_PreviousDepth.Value;
            if (m_PreviousNavBarVisibility)
            {
                // The counters come back with the bar only if they were visible before; Show uses
                // the animated, non-immediate path.
                Show(null, m_PreviousCountersVisibility);
            }
            else
            {
                Hide();
            }
            // Still holds the value from before the last counter change, because Show and Hide do
            // not change counter visibility during this call.
            if (!m_PreviousCountersVisibility)
            {
                HideCurrencyCounters(false, null);
            }

            // Undoes the depth that Show applied, returning the view to its earlier z position.
            transform.position = tempDepth;
        }
    }

    /// <summary>
    /// Hides the currency counters.
    /// </summary>
    public void HideCurrencyCounters(bool immediate = false, Action onHidden = null)
    {
        m_PreviousCountersVisibility = IsCountersVisible;
        IsCountersVisible = false;

        if (immediate)
        {
            //Scrub to the end of the animation to start in the proper position.
            m_HideCurrencyCountersAnimation.initialTime = m_HideCurrencyCountersAnimation.duration;
        }
        else
        {
            m_HideCurrencyCountersAnimation.initialTime = 0f;
        }

        // A show of the counters still in progress fires its pending callback before they start
        // hiding.
        DoCallback(ref m_CurrencyCounterShown);
        m_ShowCurrencyCountersAnimation.Stop();
        m_HideCurrencyCountersAnimation.Play();

        if (onHidden != null)
        {
            SetCallback(ref m_CurrencyCounterHidden, onHidden, m_CurrencyCounterCallbackTimer, m_HideCurrencyCountersAnimation);
        }
    }

    public void SetButtonsActive(bool isActive)
    {
        foreach (var button in m_Buttons)
        {
            button.SetActive(isActive);
        }
    }

    public void ShowMissionNotifications()
    {
        RefreshMissionsNotification();
    }

    public void HideMissionNotifications(bool immediate = false)
    {
        m_MissionNotification.HideNotificationHint(immediate);
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Returns 0 while the missions view is open, so no badge appears there; otherwise it counts
    /// the non-null completed missions.
    /// </summary>
    private int GetMissionNotificationCount()
    {
        if (FlowManager.Instance.CurrentView is MissionsView)
        {
            return 0;
        }

        return MissionDataManager.Instance.Missions.Count(x => x != null && x.IsCompleted);
    }

    private void RefreshMissionsNotification()
    {
        if (m_MissionNotification != null)
        {
            var count = GetMissionNotificationCount();
            // The badge needs both completed missions and missions unlocked in the first-time
            // flow; otherwise it is hidden.
            if (count > 0 && SingletonComponent<FTUXManager>.Instance.AreMissionsUnlocked)
            {
                m_MissionNotification.ShowNotificationHint(count);
            }
            else
            {
                m_MissionNotification.HideNotificationHint();
            }
        }
    }

    private void RefreshBoostsNotification()
    {
        if (m_BoostsNotification != null)
        {
            var count = BoostDataManager.Instance.GetNotificationCount();
            // The badge is hidden while the boosts view is selected or before a character has
            // evolved, even if the count is above 0.
            if (m_CurrentSelectedButton != m_Boosts && count > 0 && SingletonComponent<FTUXManager>.Instance.HasEvolvedCharacter)
            {
                m_BoostsNotification.ShowNotificationHint(count);
            }
            else
            {
                m_BoostsNotification.HideNotificationHint();
            }
        }
    }

    private void InitializeTelemetryCalls()
    {
        m_CharacterSelect.ButtonFiredResponse += Telemetry.MainMenu_PlayTapped;
        m_LeaderBoard.ButtonFiredResponse += Telemetry.MainMenu_BossTapped;
        m_Missions.ButtonFiredResponse += Telemetry.MainMenu_MissionTapped;
    }

    private void ClearTelemetryCalls()
    {
        m_CharacterSelect.ButtonFiredResponse -= Telemetry.MainMenu_PlayTapped;
        m_LeaderBoard.ButtonFiredResponse -= Telemetry.MainMenu_BossTapped;
        m_Missions.ButtonFiredResponse -= Telemetry.MainMenu_MissionTapped;
    }

    private void SetCallback(ref Action memberCallback, Action newCallback, BBDriftTimer timer, PlayableDirector animation)
    {
        // Callbacks added while an animation is running gather here and all fire together when the
        // timer finishes.
        memberCallback += newCallback;

        //Some quick math to ensure the callback is set correctly if the animation had to be scrubbed forward to start in the proper position.
        if ((timer.IsStarted && !timer.IsDone) || animation.time < animation.duration)
        {
            timer.Start((float)(animation.duration - animation.time));
        }
        else
        {
            DoCallback(ref memberCallback);
        }
    }

    private void OnNavBarTimerDone()
    {
        // Both are tried because the shared timer does not record which direction started it;
        // DoCallback skips a null one.
        DoCallback(ref m_NavBarShown);
        DoCallback(ref m_NavBarHidden);
    }

    private void OnCurrencyCounterTimerDone()
    {
        DoCallback(ref m_CurrencyCounterShown);
        DoCallback(ref m_CurrencyCounterHidden);
    }

    private void DoCallback(ref Action callback)
    {
        if (callback != null)
        {
            // The field is cleared before the call, so a callback that calls Show or Hide again
            // can store a new callback without it being wiped or fired twice.
            var tempCallback = callback;
            callback = null;
            tempCallback();
        }
    }

    private void SetSceneDepth()
    {
        if (!FlowManager.IsInstanceNull && FlowManager.Instance.CurrentView != null)
        {
            Vector3 tempDepth = transform.position;
            // Example: with the current view at z 100, the bar moves to z 50 while x and y stay
            // unchanged.
            tempDepth.z = FlowManager.Instance.CurrentView.transform.position.z + SCENE_DEPTH_OFFSET;

            // The first time, it stores the target depth itself; after that it stores the position
            // from before each real move, and it skips the move when the bar is already at that
            // depth.
            if (!m_PreviousDepth.HasValue || transform.position != tempDepth)
            {
                if (!m_PreviousDepth.HasValue)
                {
                    m_PreviousDepth = tempDepth;
                }
                else
                {
                    m_PreviousDepth = transform.position;
                }
                transform.position = tempDepth;
            }
        }
    }

    private void OnBoostUpgradeAnimationDone()
    {
        if (m_OnBoostUpgradeDone != null)
        {
            var temp = m_OnBoostUpgradeDone;
            m_OnBoostUpgradeDone = null;
            temp();
        }
    }

    private void ShowVisuals(Action shownCallback, bool showCurrencyCounter)
    {
        // A Hide during the one-frame delay after Show leaves this false, so the show animation is
        // not started.
        if (IsNavBarVisible == false)
        {
            return;
        }

        m_ShowNavBarAnimation.Play();

        if (shownCallback != null)
        {
            SetCallback(ref m_NavBarShown, shownCallback, m_NavBarCallbackTimer, m_ShowNavBarAnimation);
        }

        if (showCurrencyCounter)
        {
            // Uses the default arguments, so the counters' buy buttons become active.
            ShowCurrencyCounters();
        }
    }

    private void RegisterFundsCallbacks()
    {
        // Any soft or hard currency change re-checks the boosts badge.
        PlayerFunds.AddValueChanged<SoftCurrency>(OnFundsChanged);
        PlayerFunds.AddValueChanged<HardCurrency>(OnFundsChanged);
    }

    private void UnregisterFundsCallbacks()
    {
        PlayerFunds.RemoveValueChanged<SoftCurrency>(OnFundsChanged);
        PlayerFunds.RemoveValueChanged<HardCurrency>(OnFundsChanged);
    }

    private void OnFundsChanged(IFunds fund)
    {
        RefreshBoostsNotification();
    }

    #endregion
}
