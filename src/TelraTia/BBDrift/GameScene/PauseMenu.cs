using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Playables;
using TelraTia.BBDrift.BossProgression;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.FTUX;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.TextUtilities;
using TelraTia.BBDrift.Utilities.Animations;
using TelraTia.BBDrift.WorldWideEvents;
using Boosts;
using TelraTia.BBDrift.Utilities;
using TelraTia.Extensions;
using EventIcon = TelraTia.BBDrift.WorldWideEvents.EventIcon;
using TelraTia.MoreApps;

namespace TelraTia.BBDrift.GameScene
{
	/// <summary>
	/// Pause menu used for when someone has paused the game.
	/// </summary>
	public class PauseMenu : MonoBehaviour
	{
		// Constants //
		private static readonly Vector3 MISSION_PANEL_CENTER_OFFSET = new Vector3( 0f, 250f, 0f );
		private const string TITLE_EVENTS = "TITLE_EVENTS";
		private const string EVENT_NEXT = "EVENT_NEXT";
		private const string EVENT_NOTIFICATION_NEW_CAPS = "EVENT_NOTIFICATION_NEW_CAPS";
		private const float ONE_ANIMATION_FRAME_DURATION = 1f / 15f;
		private const float TIME_FOR_LONG_OUTRO = 1f;

		// Properties //
		public System.Action OnResume { get; set; }
		/// <summary>
		/// Specifies where the player is pausing the game from. Also used to designate which pause UI should be shown.
		/// </summary>
		public PauseController.ePauseType PauseType { get; private set; }

		// Editor References //
		[SerializeField] private PlayableDirector m_IntroFromLoadingDirector = null;
		[SerializeField] private PlayableDirector m_IntroDirector = null;
		[SerializeField] private PlayableDirector m_OutroDirector = null;
		[SerializeField] private PlayableDirector m_LongOutroDirector = null;
		[SerializeField] private TMPro.TextMeshPro m_CurrentDistanceText = null;
		[SerializeField] private List<TextUtilities.TextOutline> m_PauseMenuGlows = new List<TextUtilities.TextOutline>();
		[SerializeField] private LocalizedText[] m_HoldPlayTexts = null;
		// Events
		[Header( "Events" )]
		[SerializeField] private TMPro.TextMeshPro m_TimeLeftText = null;
		[SerializeField] private BoundedText m_Description1Text = null;
		[SerializeField] private BoundedText m_Description2Text = null;
		[SerializeField] private TMPro.TextMeshPro m_NextTierText = null;
		[SerializeField] private EventIcon m_EventIcon = null;
		[Space] 
		[SerializeField] private GameObject m_HomeButton = null;
		[SerializeField] private GameObject m_MissionPanel = null;
		[SerializeField] private GameObject m_EventPanel = null;
		[SerializeField] private GameObject m_EventLayout = null;
		[SerializeField] private LocalizedText m_EventsTitle = null;
		[SerializeField] private GameObject m_EventGlow = null;
		[SerializeField] private GameObject m_EventCompletedGlow = null;
		[SerializeField] private GameObject m_EventCheckmark = null;
		[SerializeField] private GameObject m_NextEventLayout = null;
		[SerializeField] private GameObject m_NewEventInTitle = null;
		[SerializeField] private GameObject m_NewEventAvailableTitle = null;
		[SerializeField] private TMPro.TextMeshPro m_NextEventTimerText = null;
		[SerializeField] private GameObject m_NoMissionLayout = null;
		[SerializeField] private GameObject m_NewMissionInTitle = null;
		[SerializeField] private GameObject m_MissionAvailableTitle = null;
		[SerializeField] private TMPro.TextMeshPro m_MissionsTimer = null;
		[Space] 
		[SerializeField] private GameObject m_BossPanel = null;
		[SerializeField] private BoundedText m_BossNameText = null;
		[SerializeField] private TMPro.TextMeshPro m_BossScoreText = null;
		[SerializeField] private PulseAlpha[] m_AlphaPulses = null;
		[SerializeField] private MenuFrame[] m_EnergyBalls = null;

		// Continue
		[Header( "Continue" )]
		[SerializeField] private GameObject m_ContinueLayout = null;
		[SerializeField] private PlayableDirector[] m_IntroFromContinue = null;
		[SerializeField] private PlayableDirector[] m_OutroFromContinue = null;
		[SerializeField] private Transform m_CharactersParent = null;
		[SerializeField] private BoundedText m_ContinueTitleText = null;

		[Space]
		[Header( "Boss/Score")]
		[SerializeField] private List<GameObject> m_BossScoreUIPanels = new List<GameObject>();
		
		// Member Data //
		private float m_TimeInPauseMenu = 0f;
		private BBDriftTimer m_DelayTimer = null;
		private BBDriftTimer m_EventTimer = new BBDriftTimer(0.0f,false);
		private Vector3? m_MissionPanelInitialPosition = null;
		private bool m_HasSeenEmptyPauseUI = false;

		// Start is called before the first frame update
		void Start()
		{
			UpdateText( -1f );
			InitializePauseMenu();
			if ( !BossDataManager.Instance.HasBoss ) {
				m_BossScoreUIPanels.ForEach( (x) => { x.SetActive( false ); } );
			}
		}

        // Update is called once per frame
        void Update()
		{
			ReloadMoreApps();
			
			// Uses unscaled time so the count keeps going even when Time.timeScale is zero.
			m_TimeInPauseMenu += Time.unscaledDeltaTime;

			if ( m_DelayTimer != null )
			{
				m_DelayTimer.Update();
			}

			m_EventTimer.Update();

			// Update directors
			float deltaTime = Mathf.Clamp( Time.unscaledDeltaTime, 0f, 0.03f );
			// The directors are advanced by hand. The step is capped at 0.03 s, so a 0.5 s frame
			// hitch moves a timeline only 0.03 s.
			if ( m_IntroDirector.state == PlayState.Playing )
			{
				m_IntroDirector.time += deltaTime;
				m_IntroDirector.Evaluate();
			}
			// Glows are re-rendered every frame while any intro is still running. Only element 0
			// of m_IntroFromContinue is checked, so the array needs at least one entry.
			if ( ( m_IntroDirector.state == PlayState.Playing && m_IntroDirector.time < m_IntroDirector.duration ) ||
				( m_IntroFromContinue[ 0 ].state == PlayState.Playing && m_IntroFromContinue[ 0 ].time < m_IntroFromContinue[ 0 ].duration ) ||
				( m_IntroFromLoadingDirector.state == PlayState.Playing && m_IntroFromLoadingDirector.time < m_IntroFromLoadingDirector.duration ) )
			{
				UpdateGlows();
			}
			for ( int i = 0; i != m_IntroFromContinue.Length; i++ )
			{
				if ( m_IntroFromContinue[ i ].state == PlayState.Playing )
				{
					m_IntroFromContinue[ i ].time += deltaTime;
					m_IntroFromContinue[ i ].Evaluate();
				}
			}
			for ( int i = 0; i != m_OutroFromContinue.Length; i++ )
			{
				if ( m_OutroFromContinue[ i ].state == PlayState.Playing )
				{
					m_OutroFromContinue[ i ].time += deltaTime;
					m_OutroFromContinue[ i ].Evaluate();
				}
			}
		}

		// Public Functions //
		/// <summary>
		/// Setups the initial visuals and puts the game into the paused state. If the score passed in is -1, it will not try to set the text to -1.
		/// </summary>
		/// <param name="score">Score.</param>
		public void Pause( float score, PauseController.ePauseType pauseType )
		{
			PauseType = pauseType;
			gameObject.SetActive( true );

			InitializePauseMenu();

			// A negative score, such as the -1 from Start, leaves the score text alone but still
			// refreshes event progress.
			if ( score >= 0 )
			{
				UpdateText( score );
			}
			else
			{
				UpdateEventProgress();
			}

			if ( PauseType == PauseController.ePauseType.GAME_SCENE )
			{
				InitializeGameScenePause();
			}
			else if ( PauseType == PauseController.ePauseType.CONTINUE )
			{
				InitializeContinueLayout();
			}
		}

		/// <summary>
		/// Sets up the visuals to animate the transition back to game and to execute the OnResume action.
		/// </summary>
		public void Resume()
		{
			// The long outro is used only for a game-scene pause that lasted at least
			// TIME_FOR_LONG_OUTRO (1 s). A continue pause plays every continue outro and times the
			// close on element 1, so that array needs at least two entries.
			PlayableDirector outroDirector = m_OutroDirector;

			// Figure out which outro to use
			if ( m_TimeInPauseMenu >= TIME_FOR_LONG_OUTRO && PauseType == PauseController.ePauseType.GAME_SCENE )
			{
				outroDirector = m_LongOutroDirector;
			}
			else if ( PauseType == PauseController.ePauseType.CONTINUE )
			{
				outroDirector = m_OutroFromContinue[ 1 ];
				for ( int i = 0; i != m_OutroFromContinue.Length; i++ )
				{
					m_OutroFromContinue[ i ].Play();
				}
			}

			// Manually turn off pulses so they don't mess with the Alpha
			for ( int i = 0; i != m_AlphaPulses.Length; i++ )
			{
				m_AlphaPulses[ i ].UseDisableAlphaOnDisabled = false;
				m_AlphaPulses[ i ].IsEnabled = false;
				// Turned back on so later disables behave as they did before.
				m_AlphaPulses[ i ].UseDisableAlphaOnDisabled = true;
			}
			for ( int i = 0; i != m_EnergyBalls.Length; i++ )
			{
				m_EnergyBalls[ i ].StopMoving();
			}

			// Snaps the loading intro to its last frame so it does not keep animating during the
			// outro.
			m_IntroFromLoadingDirector.time = m_IntroFromLoadingDirector.duration;
			m_IntroFromLoadingDirector.Evaluate();

			// Close delay is the outro length plus one 15 fps frame. For example, a 0.5 s outro
			// closes after about 0.567 s.
			m_DelayTimer = new BBDriftTimer( (float)outroDirector.duration + ONE_ANIMATION_FRAME_DURATION, false );
			m_DelayTimer.m_OnDone = OnOutroAnimationDone;
			m_DelayTimer.Start();

			m_OutroDirector.Stop();
			m_LongOutroDirector.Stop();
			m_IntroDirector.Stop();

			// Must come after the Stop calls above, because the chosen director may be one of
			// those just stopped.
			outroDirector.Play();

			if ( !m_HasSeenEmptyPauseUI )
			{
				m_HasSeenEmptyPauseUI = true;
			}
		}

		/// <summary>
		/// Immediately stop playing this UI by disabling it. Does not play any visual effects.
		/// </summary>
		public void HideImmediate()
		{
			// Closes before OnResume runs, which is the reverse of the order in
			// OnOutroAnimationDone.
			OnClosed();

			if ( OnResume != null )
			{
				OnResume();
			}
		}

		/// <summary>
		/// Starts the intro animations from the loading state.
		/// </summary>
		public void ShowIntroFromLoading()
		{
			UpdateGlows();
			for ( int i = 0; i != m_AlphaPulses.Length; i++ )
			{
				m_AlphaPulses[ i ].IsEnabled = true;
			}
			for ( int i = 0; i != m_EnergyBalls.Length; i++ )
			{
				m_EnergyBalls[ i ].StartMoving();
			}

			m_IntroFromLoadingDirector.Play();
		}

		// Private/Protected Functions //
		/// <summary>
		/// Sets up initial states for visuals and Event Timer callback.
		/// </summary>
		private void InitializePauseMenu()
		{
			m_TimeInPauseMenu = 0f;
			// Unscaled, so the intro plays even when Time.timeScale is zero.
			m_IntroDirector.timeUpdateMode = DirectorUpdateMode.UnscaledGameTime;
			m_IntroDirector.Stop();
			for ( int i = 0; i != m_IntroFromContinue.Length; i++ )
			{
				m_IntroFromContinue[ i ].timeUpdateMode = DirectorUpdateMode.UnscaledGameTime;
				m_IntroFromContinue[ i ].Stop();
			}
			for ( int i = 0; i != m_OutroFromContinue.Length; i++ )
			{
				m_OutroFromContinue[ i ].timeUpdateMode = DirectorUpdateMode.UnscaledGameTime;
				m_OutroFromContinue[ i ].Stop();
			}

			// The "is var" pattern always matches. It only declares activeBoss so it stays in
			// scope for the boss panel check below.
			if ( BossDataManager.Instance.GetActiveBoss() is var activeBoss && activeBoss != null )
			{
				m_BossNameText.UpdateText( activeBoss.LocalizedBossName );
				m_BossScoreText.text = activeBoss.Points.ToString();
			}

			if ( !EventManager.Instance.HasCurrentEvent )
			{
				// With no current event, the timer counts down to the next one and refreshes the
				// titles on each tick.
				m_EventTimer.m_OnUpdate = AssignTitles;
				m_EventTimer.Start( EventManager.Instance.GetSecondsToNextEvent() );
			}

			// Runs one frame later, after Pause has finished its layout setup, so the panel
			// visibility set there wins over what is set here and in InitializeContinueLayout.
			DelayCall.ByOneFrame( SetFTUXState );
			m_ContinueLayout.SetActive( false );
			// Keeps the panel only if it was already active and a boss exists.
			m_BossPanel.SetActive( m_BossPanel.activeSelf && activeBoss != null );
			
			for ( int i = 0; i != m_AlphaPulses.Length; i++ )
			{
				m_AlphaPulses[ i ].Initialize();
				m_AlphaPulses[ i ].IsEnabled = false;
			}
			for ( int i = 0; i != m_EnergyBalls.Length; i++ )
			{
				m_EnergyBalls[ i ].StopMoving();
			}

			AssignTitles();
		}

		private void AssignTitles()
		{
			// A tier past the last requirement means every tier is done. For example, with 3
			// requirements, tier 3 counts as no active tiers.
			bool hasActiveEventwithTiers =
				EventManager.Instance.HasCurrentEvent &&
				!( EventManager.Instance.CurrentTier > EventManager.Instance.GetTierScoreRequirements().Count - 1 );

			// Event
			if ( hasActiveEventwithTiers )
			{
				m_EventLayout.SetActive(true);
				m_NextEventLayout.SetActive(false);
				m_TimeLeftText.text = EventManager.FormatTime( m_EventTimer.TimeLeft );
				if ( m_EventsTitle.m_LocalizedKey != TITLE_EVENTS )
				{
					m_EventsTitle.SetKey(TITLE_EVENTS);
				}
			}
			else
			{
				m_EventLayout.SetActive(false);
				m_NextEventLayout.SetActive(true);
				
				int secondsToEvent = EventManager.Instance.GetSecondsToNextEvent();

				// A count of zero or less shows the "available" title and hides the timer text.
				if ( secondsToEvent > 0 )
				{
					m_NewEventInTitle.SetActive(true);
					m_NewEventAvailableTitle.SetActive(false);
					m_NextEventTimerText.text = EventManager.FormatTime( secondsToEvent );
				}
				else
				{
					m_NewEventInTitle.SetActive(false);
					m_NewEventAvailableTitle.SetActive(true);
					m_NextEventTimerText.gameObject.SetActive(false);
				}
			}

			// Mission
			bool hasMissionsEnabled =
				MissionDataManager.Instance.Missions.Count( x => x != null ) != 0;

			// Null entries are empty mission slots, so the missions count as enabled only if at
			// least one slot is filled.
			if ( hasMissionsEnabled )
			{
				m_NoMissionLayout.SetActive(false);
				m_MissionsTimer.gameObject.SetActive(false);
			}
			else
			{
				m_NoMissionLayout.SetActive(true);
				m_MissionsTimer.gameObject.SetActive(true);

				// With no missions, shows the countdown to whichever mission timer ends first.
				var shortestTimer = MissionDataManager.Instance.ShortestTimerIndex();
				var timeUntilMissionDone = MissionDataManager.Instance.TimeUntilTimerIsDone( shortestTimer );

				if ( timeUntilMissionDone.TotalSeconds > 0 )
				{
					m_MissionAvailableTitle.SetActive(false);
					m_NewMissionInTitle.SetActive(true);
					m_MissionsTimer.text = EventManager.FormatTime( (float)timeUntilMissionDone.TotalSeconds );
				}
				else
				{
					m_MissionAvailableTitle.SetActive(true);
					m_NewMissionInTitle.SetActive(false);
					m_MissionsTimer.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Resets to the state when the game is being paused before game start.
		/// </summary>
		private void InitializeGameScenePause()
		{
			if( m_DelayTimer != null )
			{
				m_DelayTimer.Stop();
			}

			m_LongOutroDirector.Stop();
			m_OutroDirector.Stop();

			m_IntroDirector.Play();

			for ( int i = 0; i != m_HoldPlayTexts.Length; i++ )
			{
				m_HoldPlayTexts[ i ].SetKey("PAUSE_HOLDPLAY");
			}

			// Same pattern as the outro: the intro length plus one frame, then
			// OnIntroAnimationDone starts the energy balls.
			m_DelayTimer = new BBDriftTimer( (float)m_IntroDirector.duration + ONE_ANIMATION_FRAME_DURATION, false );
			m_DelayTimer.m_OnDone = OnIntroAnimationDone;
			m_DelayTimer.Start();

			for ( int i = 0; i != m_AlphaPulses.Length; i++ )
			{
				m_AlphaPulses[ i ].IsEnabled = true;
			}
		}

		/// <summary>
		/// Setups the layout to match the continue layout.
		/// </summary>
		private void InitializeContinueLayout()
		{
			m_ContinueLayout.SetActive( true );
			m_MissionPanel.SetActive( false );
			m_EventPanel.SetActive( false );

			// text
			for ( int i = 0; i != m_HoldPlayTexts.Length; i++ )
			{
				m_HoldPlayTexts[ i ].SetKey("PAUSE_HOLDCONTINUE");
			}

			var currentCar = InGameServiceLocator.Instance.GetService<PlayerCar>().CurrentCar;
			// CONTINUE_WARNING is a format string whose {0} is filled with the localized name of
			// the current car.
			m_ContinueTitleText.UpdateText( string.Format( LocalizationManager.Instance.GetLocalizedString("CONTINUE_WARNING"), LocalizationManager.Instance.GetLocalizedString( LocalizationUtilities.CAR_TYPE_TOSTRING[ currentCar ] ) ) );

			// Update Visual
			foreach ( Transform child in m_CharactersParent )
			{
				var modelName = currentCar.ToString().EnumToAssetName();
				bool isCurrentCar = child.name == modelName;
				child.gameObject.SetActive( isCurrentCar );

				if (isCurrentCar)
				{
					// The doubled braces survive interpolation as {0} and {1} for String.Format.
					// For a model name of Foo, the path is
					// "SpriteAtlases/InGame/Characters/Foo/CharacterSelect_Foo/CharacterSelect_FooData".
					var path = String.Format(
					                $"SpriteAtlases/InGame/Characters/{{0}}/CharacterSelect_{{1}}/CharacterSelect_{{1}}Data",
					                modelName, modelName);

					var spriteAtlasData = AssetBundleHelper.Instance.GetAssetFromBundle<AlriLixAtlasData>(
						"bumblebee_resources", path,false);

					// Only the child matching the current car gets its atlas swapped. The others
					// are just hidden.
					child.gameObject.GetComponent<AlriLix>().SwitchCollectionAndSprite(spriteAtlasData, 1);
				}
			}

			// Intro
			for ( int i = 0; i != m_IntroFromContinue.Length; i++ )
			{
				m_IntroFromContinue[ i ].Play();
			}
		}

		/// <summary>
		/// Single function for updating all the glows based on the RenderCamera.
		/// </summary>
		private void UpdateGlows()
		{
			foreach( TextOutline textOutline in m_PauseMenuGlows )
			{
				textOutline.Render();
			}
		}

		/// <summary>
		/// Callback for when the intro animation is done.
		/// </summary>
		private void OnIntroAnimationDone()
		{
			UpdateGlows();
			for ( int i = 0; i != m_EnergyBalls.Length; i++ )
			{
				m_EnergyBalls[ i ].StartMoving();
			}
		}

		/// <summary>
		/// Updates the values displayed by text objects.
		/// </summary>
		/// <param name="score">Score.</param>
		private void UpdateText( float score )
		{
			// Due to text not updating unless the object was on, we need to fully render it before disabling.
			// We want to disable the render because continuing will update it when we have moved.
			m_BossScoreText.transform.Translate( Vector3.right * 1000 );
			// F0 rounds to a whole number, so 1234.6 shows as "1235".
			m_BossScoreText.text = score.ToString( "F0" );
			float textAlpha = m_BossScoreText.color.a;
			SetTextAlpha( 1 );
			SetTextAlpha( textAlpha );
			// Moves the text back by the same 1000 units, to where it started.
			m_BossScoreText.transform.Translate( Vector3.right * -1000 );

			UpdateEventProgress();
		}

		/// <summary>
		/// Tells the EventManager to update some of its state and updates the giant event text should it need to.
		/// </summary>
		private void UpdateEventProgress()
		{
			EventManager eventManager = EventManager.Instance;

			eventManager.OnEnterPauseMenu();

			// Needs a non-negative tier and score and a non-empty description. Otherwise the event
			// texts keep their previous values.
			if ( eventManager.CurrentTier >= 0 && eventManager.CurrentScore >= 0 && eventManager.CurrentRequirementDescription != string.Empty )
			{
				m_EventTimer.m_OnUpdate = AssignTitles;
				m_EventTimer.Start( (float)eventManager.TimeLeft.TotalSeconds );
				
				var tierProgress = eventManager.CurrentTierProgress;

				// A negative component means there is no tier data, so the text is left blank.
				if ( tierProgress.x >= 0 && tierProgress.y >= 0 )
				{
					m_NextTierText.text = string.Format( "{0}/{1}", tierProgress.x, tierProgress.y );
				}
				else
				{
					m_NextTierText.text = string.Empty;
				}

				// Completed only when both values are positive and equal. For example, 5/5 counts
				// as completed, but 0/0 does not.
				bool eventCompleted = tierProgress.x > 0 && tierProgress.y > 0 && tierProgress.x == tierProgress.y;

				m_EventGlow.SetActive( !eventCompleted );
				m_EventCompletedGlow.SetActive( eventCompleted );
				m_EventCheckmark.SetActive( eventCompleted );

				m_Description1Text.UpdateText( eventManager.CurrentEventName );
				// The description's {0} is filled with the tier target (tierProgress.y).
				m_Description2Text.UpdateText( string.Format( eventManager.CurrentRequirementDescription, tierProgress.y ) );

				m_EventIcon.SetCurrentEvent();
			}
		}

		/// <summary>
		/// Sets the alpha for the text.
		/// </summary>
		/// <param name="alpha">Alpha.</param>
		private void SetTextAlpha( float alpha )
		{
			Color textColor = m_BossScoreText.color;
			textColor.a = alpha;
			m_BossScoreText.color = textColor;
		}

		/// <summary>
		/// Callback for when the outro animation has finished playing. Turns off visuals and sets it to inactive.
		/// </summary>
		private void OnOutroAnimationDone()
		{
			// OnResume runs before the menu is disabled.
			if ( OnResume != null )
			{
				OnResume();
			}

			OnClosed();
		}

		/// <summary>
		/// Disables the GameObject.
		/// </summary>
		private void OnClosed()
		{
			gameObject.SetActive( false );
		}

		/// <summary>
		/// Sets the current FTUX state.
		/// </summary>
		private void SetFTUXState()
		{
			m_HomeButton.SetActive( !FTUXManager.Instance.IsFirstLoop );

			// The empty layout shows only during the first loop and only until the first Resume
			// sets m_HasSeenEmptyPauseUI.
			bool showAsEmpty = FTUXManager.Instance.IsFirstLoop && !m_HasSeenEmptyPauseUI;
			m_MissionPanel.SetActive( !showAsEmpty );
			m_CurrentDistanceText.gameObject.SetActive( !showAsEmpty );
			m_BossPanel.SetActive( !FTUXManager.Instance.IsFirstLoop );

			m_EventPanel.SetActive( FTUXManager.Instance.AreEventsUnlocked );
			if ( !FTUXManager.Instance.AreEventsUnlocked )
			{
				// The editor position is stored only once, before the first move to the center, so
				// restoring it later returns the panel to where it started.
				if(!m_MissionPanelInitialPosition.HasValue)
				{
					m_MissionPanelInitialPosition = m_MissionPanel.transform.localPosition;
				}
				m_MissionPanel.transform.localPosition = MISSION_PANEL_CENTER_OFFSET;
			}
			else if( m_MissionPanelInitialPosition.HasValue )
			{
				m_MissionPanel.transform.localPosition = m_MissionPanelInitialPosition.Value;
			}
		}

		/// <summary>
		/// If we can't load MoreApps Sprites the first time, try loading it up every time we spectate the pause menu.
		/// </summary>
		private void ReloadMoreApps()
		{
			// Retries every frame while the internet is reachable, no download is in progress, and
			// no app icons are available.
			if( BudgeInternetReachability.Instance.IsInternetReachable &&
				!MoreAppsManager.Instance.IsImagesDownloading &&
				MoreAppsImageDownloader.GetNumberOfAvailableAppIcons() == 0)
			{
					MoreAppsManager.Instance.InitiateDownload();
			}
		}
	}
}
