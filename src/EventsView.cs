/*
 * Runs the events screen: it lists an event's reward tiers as scroll items, drawn by a separate
 * camera onto a quad, and shows the countdown, or a no-event or no-internet message. While a
 * finished previous event or pending rewards exist, it runs a chain: the scroll finishes, the
 * complete-previous timeline plays, then the flying-crate timeline, then GiveRewards opens the
 * "FREE_CRATE" action. On regaining focus, the hide timeline plays, the new event is revealed and
 * rebuilt, and the reveal timeline plays. Each timeline step is polled in Update through a waiting
 * flag. Touch handling is turned off when a sequence scroll starts and turned back on at its end.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using TMPro;
using TelraTia.BBDrift;
using TelraTia.BBDrift.Crate;
using TelraTia.BBDrift.WorldWideEvents;
using TelraTia.BBDrift.FTUX;

public class EventsView : View
{
	/// <summary>
	/// Fills a tier's progress as score over requirement, for example 350 and 500 give "350/500".
	/// </summary>
	public const string REQUIREMENT_PROGRESS_TEXT_FORMAT = "{0}/{1}";

	private const string NO_INTERNET_MSG_KEY = "NO_INTERNET2_POPUP_MSG_2";
	private const string NO_EVENT_MSG = "There are currently no events";
	private const string NEXT_EVENT_TIME_MSG = "Next event in: ";

	/// <summary>
	/// Snapping two items before the first reward-pending tier leaves room for a visible scroll;
	/// with current tier 5 and 2 pending rewards the first pending index is 3, the snap goes to 1,
	/// then the scroll runs to 3.
	/// </summary>
	private const int SCROLL_INDEX_OFFSET = 2;
	private const float SCROLL_SPEED = 1000f;

	/// <summary>
	/// Maps the "FROM" view name to the action CloseEventsWindow triggers; names not listed go to
	/// character select.
	/// </summary>
	public static readonly Dictionary<string, string> VIEW_TO_ACTION_KEY = new Dictionary<string, string>
	{ { "CHARACTER_SELECT", "GO_TO_CHARACTER_SELECT" },
	  { "MISSIONS", "GO_TO_MISSIONS" },
      { "EVENTS", "GO_TO_EVENTS" },
      { "BOOSTS", "GO_TO_BOOSTS" },
      { "BOSS_LEADERBOARD", "GO_TO_BOSS_LEADERBOARD" },
      { "STORE", "GO_TO_STORE" } };

	[SerializeField] private TextMeshPro m_TimeLeftText;
	[SerializeField] private HighlightLocalizedText m_EventNameText;
	[SerializeField] private BoundedText m_EventDescription1Text;
	[SerializeField] private BoundedText m_EventDescription2Text;

	[SerializeField] private TierVisual m_CurrentTierVisual;
	[SerializeField] private List<TierVisual> m_CompletedTierVisuals;
	[SerializeField] private List<TierVisual> m_InactiveTierVisuals;
	[SerializeField] private List<TierVisual> m_CollectedTierVisuals;

	[SerializeField] private ScrollItemController m_Scroller;

	[SerializeField] private HighlightLocalizedText m_Title;
	[SerializeField] private LocalizedText m_NoEventText;
	[SerializeField] private EventIcon m_EventVisual;

	[Header("Render Texture")]
	[SerializeField] private Transform m_CameraMax;
	[SerializeField] private Transform m_CameraMin;
	[SerializeField] private Camera m_ScrollerCamera;
	[SerializeField] private MeshRenderer m_ScrollerQuad;

	[Header("Event Completed Sequence")]
	[SerializeField] private PlayableDirector m_CompletePreviousEventTimeline;
	[SerializeField] private PlayableDirector m_FlyingCrateTimeline;
	[SerializeField] private PlayableDirector m_HidePreviousEventTimeline;
	[SerializeField] private PlayableDirector m_RevealNewEventTimeline;

    [Space]
    [SerializeField] protected ActionUIButton m_CloseButton;

	/// <summary>
	/// Counts down either the current event's remaining time or the wait until the next event,
	/// refreshing m_TimeLeftText on each update.
	/// </summary>
	private BBDriftTimer m_TimeLeftTimer = new BBDriftTimer(0f, false);

	/// <summary>
	/// Each flag is set right before its director's Play call and cleared in Update once that
	/// director reports Paused, so its follow-up handler runs once.
	/// </summary>
	private bool m_WaitingForCompletePreviousTimeline = false;
	private bool m_WaitingForFlyingCrateTimeline = false;
	private bool m_WaitingForHidePreviousTimeline = false;
	private bool m_WaitingForRevealTimeline = false;

	/// <summary>
	/// Scroller index of the current tier, equal to the tier value passed as maxTier in
	/// InitializeCratesVisuals.
	/// </summary>
	private int m_CurrentTierIndex;
	/// <summary>
	/// Stays -1 until the first build without a previous event computes it; later builds reuse it
	/// to snap back and scroll forward again.
	/// </summary>
	private int m_FirstCollectedIndex = -1;

	private string m_PreviousView;

	private void Update()
	{
		// Ticks the countdown, then checks the four sequence timelines in chain order.
		m_TimeLeftTimer.Update();

		if (m_WaitingForCompletePreviousTimeline && m_CompletePreviousEventTimeline.state == PlayState.Paused)
		{
			m_WaitingForCompletePreviousTimeline = false;

			OnCompletePreviousEventTimelineFinished();
		}

		if(m_WaitingForFlyingCrateTimeline && m_FlyingCrateTimeline.state == PlayState.Paused)
		{
			m_WaitingForFlyingCrateTimeline = false;

			GiveRewards();
		}

		if (m_WaitingForHidePreviousTimeline && m_HidePreviousEventTimeline.state == PlayState.Paused)
		{
			m_WaitingForHidePreviousTimeline = false;

			OnHidePreviousEventFinished();
		}

		if (m_WaitingForRevealTimeline && m_RevealNewEventTimeline.state == PlayState.Paused)
		{
			m_WaitingForRevealTimeline = false;

			OnRevealNewEventFinished();
		}
	}

    /// <summary>
    /// Called when view is loaded (applied to the view stack).
    /// </summary>
    /// <param name="parameters">Parameters.</param>
    public override void OnViewLoaded(Dictionary<string, object> parameters)
    {
        base.OnViewLoaded(parameters);


        // The cheat check runs before any event state below is read.
        FTUXManager.Instance.HasSeenEventScreen = true;
        EventManager.Instance.CheckForTimeCheat();

        // A new event with no finished one to close out needs no hide and reveal sequence, so it
        // is revealed at once.
        if(EventManager.Instance.HasNewEvent && !EventManager.Instance.HasPreviousEvent)
		{
			EventManager.Instance.OnNewEventRevealed();
		}

		InitializeVisuals();

		// "FROM" must be present; a missing key makes the dictionary indexer throw before the
		// close button is wired.
		m_PreviousView = (string)parameters["FROM"];

        // Removing before adding keeps a single handler when the view is loaded more than once.
        m_CloseButton.ButtonFiredResponse -= CloseEventsWindow;
        m_CloseButton.ButtonFiredResponse += CloseEventsWindow;

        FlowManager.Instance.OnBackButtonPressed = CloseEventsWindow;
    }

	public override void OnNotify(ISubject subject, object args)
	{
        base.OnNotify(subject, args);

		// Only the scroller's SCROLL_FINISHED starts the completion chain; without a previous
		// event it goes straight to the pending-reward check.
		if((subject is ScrollItemController) && args is BaseItemController.eNotifyState)
		{
			if((BaseItemController.eNotifyState)args == BaseItemController.eNotifyState.SCROLL_FINISHED)
			{
				if(EventManager.Instance.HasPreviousEvent)
				{
					m_WaitingForCompletePreviousTimeline = true;
					m_CompletePreviousEventTimeline.Play();
				}
				else
				{
					OnCompletePreviousEventTimelineFinished();
				}
			}
		}
	}

	protected override void OnViewOpened()
	{
		base.OnViewOpened();

		PersistentObjectManager.Instance.PersistentNavBarUI.Hide(false);
		PersistentObjectManager.Instance.PersistentNavBarUI.UpdateButtonStates();
        PersistentObjectManager.Instance.PersistentNavBarUI.ShowCurrencyCounters(null, true);

		// Starts the scroll whose SCROLL_FINISHED notification drives OnNotify.
		ScrollToCurrentItem();
	}

	protected override void OnFocusGain()
	{
		base.OnFocusGain();

		// With a finished event still pending, the hide timeline starts a frame later; otherwise
		// the list is rebuilt from current state and touches, disabled by ScrollToCurrentItem, are
		// restored.
		if(EventManager.Instance.HasPreviousEvent)
		{
			DelayCall.ByOneFrame(StartHidePreviousEventTimeline);
		}
		else
		{
			m_Scroller.ClearScrollController();
			m_Scroller.ScrollData.ComponentList.Clear();
			InitializeVisuals();

            TouchManager.Instance.IsHandlingTouches = true;
		}
	}

	private void InitializeVisuals()
	{
		EventManager eventManager = EventManager.Instance;

		// With neither event available, the internet check decides which message replaces the tier
		// list.
		if(!eventManager.HasCurrentEvent && !EventManager.Instance.HasPreviousEvent)
		{
			if(!BudgeInternetReachability.Instance.IsInternetReachable)
			{
				InitializeNoInternetVisuals();
			}
			else
			{
				InitializeNoEventVisuals();
			}

			return;
		}

		string nameKey = eventManager.CurrentEventName;
		string descriptionKey1 = eventManager.CurrentEventDescription1;
		string descriptionKey2 = eventManager.CurrentEventDescription2;
		string descriptionFormat = eventManager.CurrentRequirementDescription;
		List<int> scoreRequirements = eventManager.GetTierScoreRequirements();

		// A finished previous event takes precedence over the current one, and its screen shows no
		// countdown.
		if (EventManager.Instance.HasPreviousEvent)
		{
			nameKey = eventManager.PreviousEventName;
			descriptionKey1 = eventManager.PreviousEventDescription1;
			descriptionKey2 = eventManager.PreviousEventDescription2;
			descriptionFormat = eventManager.PreviousEventRequirementDescription;
			scoreRequirements = eventManager.GetPreviousTierScoreRequirements();

			m_TimeLeftText.gameObject.SetActive(false);

			m_EventVisual.SetPreviousEvent();
		}
		else
		{
			// On expiry the timer calls OnCurrentEventExpired.
			m_TimeLeftTimer.StartTime = (float)eventManager.TimeLeft.TotalSeconds;
			m_TimeLeftTimer.m_OnUpdate = UpdateTimeLeft;
			m_TimeLeftTimer.m_OnDone = OnCurrentEventExpired;
			m_TimeLeftTimer.Start();

			UpdateTimeLeft();

			m_EventVisual.SetCurrentEvent();
		}

		m_EventNameText.UpdateText(nameKey);
		m_EventDescription1Text.UpdateText(descriptionKey1);
		m_EventDescription2Text.UpdateText(descriptionKey2);

		m_CurrentTierIndex = 0;
		m_Scroller.ScrollData.ComponentList.Clear();

		// The last collected tier and the reached tier split the list into collected, completed,
		// current and inactive entries.
		int providedTier = EventManager.Instance.LastCollectedTier;
		int currentTier = eventManager.CurrentTier;

		if (EventManager.Instance.HasPreviousEvent)
		{
			currentTier = eventManager.PreviousTier;
		}

		InitializeCratesVisuals(providedTier, currentTier, scoreRequirements, descriptionFormat);

		// The scroller is initialized only after InitializeCratesVisuals has filled the component
		// list.
		m_Scroller.ScrollData.Initialization(true);
		m_Scroller.ResetScrollController();

		InitializeRenderTexture();

		// For a previous event it snaps straight to the current tier. On the first build it snaps
		// two before the first pending tier, or to the current tier when nothing is pending. On
		// later builds it snaps back and scrolls forward.
		if(EventManager.Instance.HasPreviousEvent)
		{
			m_Scroller.SnapToItem(m_CurrentTierIndex);
		}
		else if(m_FirstCollectedIndex < 0)
		{
			int rewardsToGive = EventManager.Instance.NumPendingRewards;
			m_FirstCollectedIndex = m_CurrentTierIndex - rewardsToGive;

			if (rewardsToGive > 0)
            {
                m_Scroller.SnapToItem(m_FirstCollectedIndex - SCROLL_INDEX_OFFSET);
            }
			else
			{
				m_Scroller.SnapToItem(m_CurrentTierIndex);
			}
		}
		else
		{
			m_Scroller.SnapToItem(m_FirstCollectedIndex - SCROLL_INDEX_OFFSET);
			ScrollToCurrentItem();
		}
	}

	/// <summary>
	/// For 6 requirements, minTier 2 and maxTier 4, tiers 0-1 are collected, 2-3 completed, 4 is
	/// the current visual showing CurrentScore, and 5 is inactive. Collected visuals are skipped
	/// when maxTier is 0. Each visual list is indexed by tier, so each needs at least as many
	/// entries as there are requirements.
	/// </summary>
	private void InitializeCratesVisuals(int minTier, int maxTier, List<int> scoreRequirements, string requirementDescriptionFormat)
	{
		int completedIndex = 0;
		int inactiveIndex = 0;
		int collectedIndex = 0;

		m_CurrentTierIndex = maxTier;

		for(int i = 0; i < scoreRequirements.Count; i++)
		{
			// Hides visuals left active by an earlier build; the current visual is hidden here so
			// the activeSelf check below hands it to one tier only.
			m_InactiveTierVisuals[i].gameObject.SetActive(false);
			m_CompletedTierVisuals[i].gameObject.SetActive(false);
			m_CollectedTierVisuals[i].gameObject.SetActive(false);
			m_CurrentTierVisual.gameObject.SetActive(false);
		}

		for(int i = 0; i < scoreRequirements.Count; i++)
		{
			TierVisual tierVisual = null;
			int score = 0;

			if(i < minTier && maxTier > 0)
			{
				tierVisual = m_CollectedTierVisuals[collectedIndex++];
				score = scoreRequirements[i];
			}
			else if(i < maxTier)
			{
				tierVisual = m_CompletedTierVisuals[completedIndex++];
				score = scoreRequirements[i];
			}
			else if(!m_CurrentTierVisual.gameObject.activeSelf)
			{
				tierVisual = m_CurrentTierVisual;
				score = EventManager.Instance.CurrentScore;
			}
			else
			{
				tierVisual = m_InactiveTierVisuals[inactiveIndex++];
				score = 0;
			}

			if(tierVisual != null)
			{
				// Ramp profiles are one-based, so tier index 0 uses profile 1.
				tierVisual.SetRamp(i + 1);
				tierVisual.gameObject.SetActive(true);
				m_Scroller.ScrollData.ComponentList.Add(tierVisual.ScrollDataItem);

				if(tierVisual.RequirementDescriptionText != null)
				{
					// The requirement value fills the format's {0}; an empty format clears the
					// description text.
					if(!string.IsNullOrEmpty(requirementDescriptionFormat))
					{
						tierVisual.RequirementDescriptionText.UpdateText(string.Format(requirementDescriptionFormat, scoreRequirements[i]));
					}
					else
					{
						tierVisual.RequirementDescriptionText.UpdateText(string.Empty);
					}
				}

				if(tierVisual.RequirementProgressText != null)
				{
					tierVisual.RequirementProgressText.text = string.Format(REQUIREMENT_PROGRESS_TEXT_FORMAT, score, scoreRequirements[i]);
				}
			}
		}
	}

	private void InitializeNoEventVisuals()
	{
		// With no time left, the title is hidden instead of showing a countdown.
		int secondsLeft = EventManager.Instance.GetSecondsToNextEvent();

		if(secondsLeft > 0)
		{
			m_TimeLeftTimer.StartTime = secondsLeft;
			m_TimeLeftTimer.m_OnUpdate = UpdateTimeLeft;
			// No OnDone callback is set, so reaching zero only stops updating the text.
			m_TimeLeftTimer.Start();

			UpdateTimeLeft();
			m_Title.UpdateText(NEXT_EVENT_TIME_MSG);
		}
		else
		{
			m_TimeLeftText.text = string.Empty;
			m_Title.gameObject.SetActive(false);
		}

		m_NoEventText.gameObject.SetActive(true);
		m_NoEventText.m_DefaultText = NO_EVENT_MSG;

		m_EventVisual.gameObject.SetActive(false);
		m_EventNameText.gameObject.SetActive(false);
		m_EventDescription1Text.gameObject.SetActive(false);
		m_EventDescription2Text.gameObject.SetActive(false);
	}

	private void InitializeNoInternetVisuals()
	{
		m_NoEventText.gameObject.SetActive(true);
		m_NoEventText.SetKey(NO_INTERNET_MSG_KEY);

		m_TimeLeftText.text = string.Empty;

		m_EventVisual.gameObject.SetActive(false);
		m_EventNameText.gameObject.SetActive(false);
		m_EventDescription1Text.gameObject.SetActive(false);
		m_EventDescription2Text.gameObject.SetActive(false);
	}

	private void InitializeRenderTexture()
	{
		Vector2 renderQuadSize = Vector2.zero;

		// The region's height is the vertical distance between the two markers. Its width is the
		// GUI camera's full visible width, scaled by the scroller camera's lossy x scale.
		renderQuadSize.y = m_CameraMax.position.y - m_CameraMin.position.y;
		renderQuadSize.x = CameraManager.Instance.GUICamera.orthographicSize * 2f * CameraManager.Instance.GUICamera.aspect * m_ScrollerCamera.transform.lossyScale.x;

		Vector3 pos = m_ScrollerCamera.transform.position;
		pos.y = (m_CameraMax.position.y + m_CameraMin.position.y) / 2f;
		m_ScrollerCamera.transform.position = pos;

		// Markers at y 3 and -1 give height 4, center 1 and orthographic size 2. A GUI camera of
		// size 5 and aspect 1.6 at scale 1 gives width 16 and aspect 4, so the camera frames
		// exactly the marker region.
		m_ScrollerCamera.orthographicSize = renderQuadSize.y / 2f;
		m_ScrollerCamera.aspect = renderQuadSize.x / renderQuadSize.y;

		// The quad is sized to the same region and moved to the same center height so the render
		// covers it one to one.
		m_ScrollerQuad.transform.localScale = new Vector3(renderQuadSize.x / m_ScrollerCamera.transform.lossyScale.x, renderQuadSize.y / m_ScrollerCamera.transform.lossyScale.y , 1f);

		pos = m_ScrollerQuad.transform.position;
		pos.y = (m_CameraMax.position.y + m_CameraMin.position.y) / 2f;
		m_ScrollerQuad.transform.position = pos;
	}

	private void UpdateTimeLeft()
	{
		m_TimeLeftText.text = EventManager.FormatTime(m_TimeLeftTimer.TimeLeft);
	}

	private void StartHidePreviousEventTimeline()
	{
		// Each "HideScrollItem" track binds to the Animator of the scroll item named by the stream
		// name's last character, so "HideScrollItem3" drives item 3. Only indices 0-9 can be
		// named, a non-digit ending makes int.Parse throw, and indices past the list are left
		// unbound.
		foreach(var output in m_HidePreviousEventTimeline.playableAsset.outputs)
		{
			if(output.streamName.Contains("HideScrollItem"))
			{
				int index = int.Parse(output.streamName.Substring(output.streamName.Length - 1));
				if(index < m_Scroller.ScrollData.ComponentList.Count)
				{
					Animator animator = m_Scroller.ScrollData.ComponentList[index].m_ToBeDisplayed.GetComponent<Animator>();

					m_HidePreviousEventTimeline.SetGenericBinding(output.sourceObject, animator);
				}
			}
		}

		m_WaitingForHidePreviousTimeline = true;
		m_HidePreviousEventTimeline.Play();
	}

	private void StartRevealNewEventTimeline()
	{
		PersistentObjectManager.Instance.PersistentNavBarUI.UpdateButtonStates();

		// Binds "ShowScrollItem" tracks to the rebuilt list in the same way as
		// StartHidePreviousEventTimeline.
		foreach(var output in m_RevealNewEventTimeline.playableAsset.outputs)
		{
			if(output.streamName.Contains("ShowScrollItem"))
			{
				int index = int.Parse(output.streamName.Substring(output.streamName.Length - 1));
				if(index < m_Scroller.ScrollData.ComponentList.Count)
				{
					Animator animator = m_Scroller.ScrollData.ComponentList[index].m_ToBeDisplayed.GetComponent<Animator>();
					m_RevealNewEventTimeline.SetGenericBinding(output.sourceObject, animator);
				}
			}
		}

		m_WaitingForRevealTimeline = true;
		m_RevealNewEventTimeline.Play();
	}

	private void OnCompletePreviousEventTimelineFinished()
	{
		// Pending rewards move the completed crates to the GUI layer before the flying-crate
		// timeline. With none, a previous event goes straight to hiding, and otherwise nothing
		// follows.
		if(EventManager.Instance.NumPendingRewards > 0)
		{
			for(int i = 0; i < m_CompletedTierVisuals.Count; i++)
			{
				m_CompletedTierVisuals[i].SetCrateLayer();
			}

			m_WaitingForFlyingCrateTimeline = true;
			m_FlyingCrateTimeline.Play();
		}
		else if(EventManager.Instance.HasPreviousEvent)
		{
			StartHidePreviousEventTimeline();
		}
	}

	private void GiveRewards()
	{
		Dictionary<string, object> data = new Dictionary<string, object>();
		List<CrateConfig.sRewardInfo> rewards = new List<CrateConfig.sRewardInfo>();
		List<CrateConfig.VisualType> crateVisuals = new List<CrateConfig.VisualType>();
		List<int> crateOrder = new List<int>();
		// EventManager fills the three lists, which are passed to the crate action under the keys
		// below.
		EventManager.Instance.GetPendingRewards(ref rewards, ref crateVisuals, ref crateOrder);

		if(rewards.Count > 0)
		{
			data.Add("RewardInfo", rewards);
			data.Add("CrateVisual", crateVisuals);
			data.Add("CrateTier", crateOrder);
			data.Add("IS_EVENT_REWARD", true);

			FlowManager.Instance.TriggerAction("FREE_CRATE", data, null, LoadSceneMode.Additive);
		}
	}

	private void OnHidePreviousEventFinished()
	{
		for(int i = 0; i < m_CompletedTierVisuals.Count; i++)
		{
			// Returns crates moved by the flying timeline to their local origin and the
			// StatDisplay layer before the list is rebuilt.
			m_CompletedTierVisuals[i].ResetCratePosition();
		}
		// Called before InitializeVisuals so the rebuild reads the new event's state, and the
		// reveal timeline then binds against the new items.
		EventManager.Instance.OnNewEventRevealed();

		m_Scroller.ClearScrollController();
		m_Scroller.ScrollData.ComponentList.Clear();
		InitializeVisuals();
		StartRevealNewEventTimeline();
	}

	private void OnRevealNewEventFinished()
	{
		// Final step of the reveal sequence, restoring touches disabled by ScrollToCurrentItem.
		TouchManager.Instance.IsHandlingTouches = true;
	}

	private void OnCurrentEventExpired()
	{
		// Cleared so expiry is handled only once even if the timer reports done again.
		m_TimeLeftTimer.m_OnDone = null;
		EventManager.Instance.RefreshCurrentEventState();
		ScrollToCurrentItem();
	}

	private void ScrollToCurrentItem()
	{
        //Hold scrolling until last collected reward is revealed
		//Revealing can start the next scroll
		if(EventManager.Instance.HasPreviousEvent)
		{
			// Scrolls to the first item and blocks touches until the hide and reveal sequence
			// re-enables them.
			m_Scroller.ScrollTo(SCROLL_SPEED, 0, false);
			TouchManager.Instance.IsHandlingTouches = false;
		}
		else if(EventManager.Instance.NumPendingRewards > 0)
		{
			// Scrolls to the first tier whose reward is still pending, for example current tier 5
			// with 2 pending gives 3.
			m_Scroller.ScrollTo(SCROLL_SPEED, m_CurrentTierIndex - EventManager.Instance.NumPendingRewards, false);
			TouchManager.Instance.IsHandlingTouches = false;
		}
		else if (m_FirstCollectedIndex >= 0) //don't scroll on initialization when its not necessary
		{
			m_Scroller.ScrollTo(SCROLL_SPEED, m_CurrentTierIndex, false);
		}
	}

    private void CloseEventsWindow()
    {
        // Drops the back-button handler set in OnViewLoaded before leaving.
        FlowManager.Instance.OnBackButtonPressed = null;

        if (VIEW_TO_ACTION_KEY.ContainsKey(m_PreviousView))
        {
            FlowManager.Instance.TriggerAction(VIEW_TO_ACTION_KEY[m_PreviousView], null, null, LoadSceneMode.Additive);
        }
        else
        {
            FlowManager.Instance.TriggerAction("GO_TO_CHARACTER_SELECT", null, null, LoadSceneMode.Additive);
        }
    }
}
