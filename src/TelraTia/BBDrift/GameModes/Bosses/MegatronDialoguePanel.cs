/*
 * Shows a dialogue banner either as an in-game taunt or as a menu taunt that holds until the skip
 * button is tapped. Update advances the timeline by hand, using scaled or unscaled delta time.
 * When a tap is required, it pauses at 2.5 seconds and freezes the base delay timer and the audio
 * timer until UnPauseTimeline clears the flag. Both entry points reset the timeline, set the
 * panel's depth and reach PlaySequence, directly or through the delayed-panel timer, whose
 * arguments are kept in fields. Completion lets the pause controller pause again, hides the skip
 * button and deactivates the panel.
 */
using TelraTia.BBDrift.FTUX;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.TextUtilities;
using TelraTia.BBDrift.Timeline;
using TelraTia.Extensions;
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;

namespace TelraTia.BBDrift.GameModes.Bosses
{
	public class MegatronDialoguePanel : BossSequence
	{
		/// <summary>
		/// Timeline time at which a menu taunt holds for a tap.
		/// </summary>
		private const float TIMELINE_PAUSE_TIME = 2.5f;
		private const string DECEPTICON_NAME_MEGATRON = "DECEPTICON_NAME_MEGATRON";
		private const float Z_DEPTH_IN_MENUES = -100f;
		private const float Z_DEPTH_IN_GAME = 10.0f;
		/// <summary>
		/// Overlay opacity ceiling in game; menus use the darker 0.85.
		/// </summary>
		private const float MAX_ALPHA_INGAME_OVERLAY = 0.3f;
		private const float MAX_ALPHA_INMENU_OVERLAY = 0.85f;
		private const string DECEPTICON_SFX_FORMAT = "TBBO_VOC_{0}";

		public enum eSFXSequenceType
		{
			NONE,
			SINGLE,
			BOSS_PLUS_SFX,
		}

		[SerializeField]
		private BoundedText m_Text;
		[SerializeField]
		private TextOutline m_TextOutline;
		[SerializeField]
		private BoundedText m_DialogueText;
		[SerializeField]
		private TimelineFadeClamped m_FadingOverlay;
		[SerializeField]
		private AudioClip m_MegatronLaugh;
		[SerializeField]
		private ActionUIButton m_SkipButton;

		[Header("Timeline")]
		[SerializeField]
		private System.Collections.Generic.List<TimelineColorLerp> m_BackgroundLerpingPanels = new System.Collections.Generic.List<TimelineColorLerp>();

		/// <summary>
		/// Exposes the base completion delegate; assigning it replaces any existing handlers.
		/// </summary>
		public System.Action OnSequenceCompleted
		{
			get
			{
				return m_OnSequenceComplete;
			}
			set
			{
				m_OnSequenceComplete = value;
			}
		}

		private StoppableCoroutine m_SFXDelayCoroutine;
		/// <summary>
		/// Plays the laugh clip once the timeline's duration has elapsed.
		/// </summary>
		private BBDriftTimer m_AudioDelayTimer = new BBDriftTimer( 0, false );
		/// <summary>
		/// Delays an in-game taunt; it ticks even while the timeline is held.
		/// </summary>
		private BBDriftTimer m_DelayPanelTimer = new BBDriftTimer( 0, false );
		/// <summary>
		/// The fields below keep the deferred taunt's arguments until OnDelayPanelTimerDone passes
		/// them to PlaySequence.
		/// </summary>
		private string m_DelayedPanelKey;
		private bool m_DelayedPanelIsInGameVal;
		private eSFXSequenceType m_DelayPanelSFXSequenceType;
		private string m_DelayedPanelSFX;
		private bool m_IsPaused;
		private bool m_RequireTapToComplete;

		public System.Action m_OnIntroSequenceStart;

		protected override void Awake()
		{
			base.Awake();
            gameObject.SetActive(false);
		}

		protected override void Update()
		{
			// Time is advanced and evaluated here instead of by normal playback, so the hold and
			// the time-scale choice take effect.
			if (m_Timeline.state == PlayState.Playing && !m_IsPaused)
			{
				m_Timeline.time = m_Timeline.time + ( ( m_UseScaledTime ) ? Time.deltaTime : Time.unscaledDeltaTime );
				m_Timeline.Evaluate();

				// Only menu taunts set m_RequireTapToComplete, so in-game taunts never hold.
				if ( m_RequireTapToComplete && m_Timeline.time >= TIMELINE_PAUSE_TIME )
				{
					m_IsPaused = true;
				}
			}

			// While held, the base delay timer and the laugh timer stop counting, so they resume
			// only after the tap.
			if ( !m_IsPaused )
			{
				m_DelayTimer.Update();
				m_AudioDelayTimer.Update();
			}

			m_DelayPanelTimer.Update();
		}

		void OnDestroy()
		{
			if ( m_SFXDelayCoroutine != null )
			{
				m_SFXDelayCoroutine.Stop();
				m_SFXDelayCoroutine = null;
			}

			// Clears the callbacks so the timers cannot call into the destroyed panel.
			m_DelayPanelTimer.m_OnDone = null;
			m_AudioDelayTimer.m_OnDone = null;
		}

		/// <summary>
		/// Starts an inGame Megatron Taunt
		/// </summary>
		public void PlayMegatronInGameTaunt(string localizedKey, float delay = 0, eSFXSequenceType sfxType = eSFXSequenceType.NONE, string sfx = default(string))
		{
			// In-game taunts run straight through without waiting for a tap.
			m_RequireTapToComplete = false;
			m_IsPaused = false;

            gameObject.SetActive(true);

			ResetTimeline();
			var position = transform.position;
			position.z = Z_DEPTH_IN_GAME;
			transform.position = position;

			// Blocks pausing for the length of the taunt; OnSequenceComplete allows it again.
			OnIngameTaunt();

			// A second delayed call made before the timer fires overwrites the kept arguments.
			if ( delay > 0 )
			{
				m_DelayedPanelIsInGameVal = true;
				m_DelayedPanelKey = localizedKey;
				m_DelayPanelSFXSequenceType = sfxType;
				m_DelayedPanelSFX = sfx;
				m_DelayPanelTimer.Start( delay );
				m_DelayPanelTimer.m_OnDone = OnDelayPanelTimerDone;
			}
			else
			{
				PlaySequence( localizedKey, true, sfxType, sfx );
			}
		}

		/// <summary>
		/// Starts a menu based Megatron Taunt. Holds until user taps the skip button.
		/// </summary>
		/// <param name="localizedKey">Localization key of the text to display</param>
		public void PlayMenuTaunt(string localizedKey)
		{
			m_RequireTapToComplete = true;
			m_IsPaused = false;

			m_SkipButton.gameObject.SetActive( true );

			// Removing before adding keeps a single subscription across repeated menu taunts.
			m_SkipButton.ButtonFiredResponse -= UnPauseTimeline;
			m_SkipButton.ButtonFiredResponse += UnPauseTimeline;

            gameObject.SetActive(true);
			ResetTimeline();
			var position = transform.position;
			position.z = Z_DEPTH_IN_MENUES;
			transform.position = position;

			PlaySequence( localizedKey, false );
		}

		void PlaySequence( string localizedKey, bool isInGame, eSFXSequenceType sfxType = eSFXSequenceType.NONE, string sfx = null )
		{
			// Unscaled time lets the banner advance whatever the game's time scale is.
			UseScaledTime = false;
			m_DialogueText.UpdateText( LocalizationManager.Instance.GetLocalizedString( localizedKey ) );
			m_FadingOverlay.MaxAlpha = isInGame ? MAX_ALPHA_INGAME_OVERLAY : MAX_ALPHA_INMENU_OVERLAY;
			m_FadingOverlay.UseClampAlpha = true;
			var text = LocalizationManager.Instance.GetLocalizedString( DECEPTICON_NAME_MEGATRON );

			if ( m_OnIntroSequenceStart != null )
				m_OnIntroSequenceStart();

			// The localized name is passed as the boss name; PlaySFXs strips its spaces to build
			// the voice key.
			m_SFXDelayCoroutine = new StoppableCoroutine( this, PlaySFXs( text, sfxType, sfx, 0  ) );
			m_Text.UpdateText( text );
			m_TextOutline.Render();

			//play sound effect
			if ( !SingletonComponent<FTUXManager>.Instance.HasSeenMissions && SingletonComponent<FTUXManager>.Instance.HasReachedFTUXMegatronInRun )
			{
				m_AudioDelayTimer.Start( (float)m_Timeline.duration );
				m_AudioDelayTimer.m_OnDone = OnAudioTimerDone;
			}

			base.BeginSequence( text, string.Empty, null, 0 );
			ToggleBackgroundColorLerp( false );
		}

		protected override void OnSequenceComplete()
		{
			base.OnSequenceComplete();
			// Lets the game pause again, whether or not this was an in-game taunt.
			ResumePausing();
			m_SkipButton.gameObject.SetActive( false );
            gameObject.SetActive(false);
		}

		void UnPauseTimeline()
		{
			// A tap before the hold point does nothing and keeps the subscription for the real
			// hold.
			if ( m_IsPaused )
			{
				m_IsPaused = false;
				m_RequireTapToComplete = false;
				m_SkipButton.ButtonFiredResponse -= UnPauseTimeline;
			}
		}
        
		/// <summary>
		/// NONE plays nothing. SINGLE plays the SFXKey clip. BOSS_PLUS_SFX plays the name clip,
		/// then SFXKey delayed by that clip's length. If the first clip is not found, nothing
		/// plays.
		/// </summary>
		IEnumerator PlaySFXs( string bossName, eSFXSequenceType sequenceType, string SFXKey, float delay )
		{
			yield return new WaitForSeconds( delay );

			bossName = bossName.Replace( " ", string.Empty );
			bool playSecondSFX = false;
			AudioClip clip = null;

			switch ( sequenceType )
			{
				case eSFXSequenceType.NONE:
					break;
				case eSFXSequenceType.SINGLE:
					clip = AudioManager.Instance.FindSFX( SFXKey );
					break;
				case eSFXSequenceType.BOSS_PLUS_SFX:
					clip = AudioManager.Instance.FindSFX( string.Format( DECEPTICON_SFX_FORMAT, bossName ) );
					playSecondSFX = true; ;
					break;
				default:
					break;
			}

			if ( clip != null )
			{
				AudioManager.Instance.PlaySFX( clip );
				if ( playSecondSFX ) AudioManager.Instance.PlayDelayedSFX( SFXKey, clip.length );
			}
		}

		void ToggleBackgroundColorLerp( bool disable )
		{
			for ( int i = 0; i < m_BackgroundLerpingPanels.Count; i++ )
			{
				m_BackgroundLerpingPanels[i].OverrideDisable = disable;
			}
		}

		void OnAudioTimerDone()
		{
			AudioManager.Instance.PlaySFX( m_MegatronLaugh );
		}

		void OnDelayPanelTimerDone()
		{
			PlaySequence( m_DelayedPanelKey, m_DelayedPanelIsInGameVal, m_DelayPanelSFXSequenceType, m_DelayedPanelSFX );
		}

		void ResetTimeline()
		{
			m_Timeline.time = 0;
			m_Timeline.Evaluate();
			m_Timeline.Stop();
		}

		/// <summary>
		/// Blocks pausing only if a PauseController service is registered.
		/// </summary>
		void OnIngameTaunt()
		{
			PauseController pauseController = InGameServiceLocator.Instance.GetService<PauseController>();
			if ( pauseController != null )
			{
				BlockPausing();
			}
		}

		/// <summary>
		/// Skips the work when the service locator instance is gone.
		/// </summary>
		void ResumePausing()
		{
			if ( !InGameServiceLocator.IsInstanceNull )
			{
				PauseController pauseController = InGameServiceLocator.Instance.GetService<PauseController>();
				if ( pauseController != null )
				{
					pauseController.CanPause = true;
				}
			}
		}

		protected void BlockPausing()
		{
			if ( !InGameServiceLocator.IsInstanceNull )
			{
				PauseController pauseController = InGameServiceLocator.Instance.GetService<PauseController>();
				if ( pauseController != null )
				{
					pauseController.CanPause = false;
				}
			}
		}
	}
}
