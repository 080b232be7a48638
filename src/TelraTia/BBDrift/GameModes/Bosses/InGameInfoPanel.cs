/*
 * Drives a banner panel that announces bosses and enemy bases on a shared timeline, with a
 * portrait or logo icon, outlined text and voice clips. Awake subscribes to score events and
 * segment spawns, then hides the panel. A base-destroy score or a base entry segment reveals the
 * panel and starts the matching base sequence, after an optional delay timer that Update ticks.
 * Each entry point sets m_CurrentState, rewinds the timeline, hands off to
 * BossSequence.BeginSequence and renders icon and text. On completion OnSequenceDone stamps the
 * time for the finished state, which HasActionFiredRecently compares against later.
 */
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.GameEvents;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.Score;
using TelraTia.BBDrift.TextUtilities;
using TelraTia.BBDrift.Timeline;
using TelraTia.BBDrift.VFX;
using TelraTia.Extensions;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using static TelraTia.BBDrift.GameScene.InGameRenderTexture;

namespace TelraTia.BBDrift.GameModes.Bosses
{
	public class InGameInfoPanel : BossSequence
	{
		public enum eAnimationStates
		{
			NONE,
			BASE_DESTROYED,
			BASE_DETECTED,
			BOSS_INTRO,
			BOSS_INCOMING,
		}

		/// <summary>
		/// Formatted with the boss name, spaces removed, to find that boss's voice clip.
		/// </summary>
		const string DECEPTICON_SFX_FORMAT = "TBBO_VOC_{0}";
		const string INCOMING_SFX_KEY = "TBBO_VOC_Incoming";
		const string DEFEATED_SFX_KEY = "TBBO_VOC_Defeated";
		const string DEFEAT_SFX_KEY = "TBBO_VOC_Defeat";
		const string BASE_INCOMING_SFX = "TBBO_VOC_BaseDetected";
		const string BASE_DESTROYED_SFX = "TBBO_VOC_BaseDestroyed";
		const string GENERIC_DECEPTICON_ICON_KEY = "BannerLogo";
		const float MUSIC_DUCKING_VOLUME = 0.2f;
		const float BASE_DESTROYED_VOC_DELAY = 0.7f;
		/// <summary>
		/// Default window, in seconds, used by HasActionFiredRecently.
		/// </summary>
		const float ACTION_TIME_FRAME_DURATION = 5f; //in seconds

		[SerializeField]
		private float m_DelayBaseDestroyed = 2.0f;
		[SerializeField]
		private float m_DelayBaseIncoming = 1.5f;
		[SerializeField]
		private BoundedText m_Text;
		[SerializeField]
		private TextOutline m_TextOutline;
		[SerializeField]
		private MeshFilter m_RobotSprite;
		[SerializeField]
		private TextOutline m_BossOutline;
		[SerializeField]
		private Electricity m_ElecticityController;
		[SerializeField]
		private AudioClip m_BaseDestroyedJingle;

		[Header("Decepticon Base")]
		[Space]
		[SerializeField]
		private string m_BaseIncomingLocalizedKey;
		[SerializeField]
		private string m_BaseDestroyedLocalizedKey;

		[Header("Timeline")]
		[SerializeField]
		private List<TimelineColorLerp> m_BackgroundLerpingPanels = new List<TimelineColorLerp>();

		[Space]
		[SerializeField]
		private InGameRenderTexture m_PortraitCapture;

		/// <summary>
		/// Invoked by both BeginSequence overloads before the base sequence starts;
		/// BeginIntroductionSequence does not fire it.
		/// </summary>
		public System.Action m_OnIntroSequenceStart;
		/// <summary>
		/// One-shot: OnSequenceDone clears it before invoking it, so a listener must register again
		/// for each sequence.
		/// </summary>
		public System.Action m_OnSequenceEnd;

		/// <summary>
		/// Kept so OnDestroy can stop a voice coroutine that is still waiting out its delay.
		/// </summary>
		private StoppableCoroutine m_SFXDelayCoroutine;
		/// <summary>
		/// Shared by the incoming and destroyed paths, so starting one restarts the timer and
		/// replaces its m_OnDone callback.
		/// </summary>
		private BBDriftTimer m_BasePanelDelayTimer = new BBDriftTimer(0f);
		/// <summary>
		/// Time.time at which each state's sequence last completed.
		/// </summary>
		private Dictionary<eAnimationStates, float> m_TimeSinceActionFired = new Dictionary<eAnimationStates, float>();
		private eAnimationStates m_CurrentState;

		public eAnimationStates CurrentState
		{
			get
			{
				return m_CurrentState;
			}
		}

		protected override void Awake()
		{
			base.Awake();

			//Init Base incoming
			GameEventDispatcher.AddEventHandler<ScoreEvent>(CheckForBaseDestroyed);
			InGameServiceLocator.Instance.GetService<GameModeController>().SegmentSpawned += OnSegmentSpawned;
            // Hidden until a sequence or a base event activates it.
            gameObject.SetActive(false);
		}

		/// <summary>
		/// Renders the text and starts playing the boss banner animation and sound effects
		/// </summary>
		/// <param name="bossName">Used for animation SFX and as format argument(Boss name)</param>
		/// <param name="localizedKey">Localization key for banner text</param>
		/// <param name="onSequenceComplete">Optional.  Called when sequence is completed</param>
		public override void BeginSequence(string bossName, string localizedKey, System.Action onSequenceComplete = null, float delay = 0)
		{
			m_CurrentState = eAnimationStates.BOSS_INCOMING;
			m_EndDelay = 1;
			gameObject.SetActive( true );
			ResetTimeline();

			if ( m_OnIntroSequenceStart != null )
				m_OnIntroSequenceStart();

			base.BeginSequence(bossName, localizedKey, onSequenceComplete, delay);
			ToggleBackgroundColorLerp( false );

			// Appended after the base call, so OnSequenceDone runs when the sequence completes.
			m_OnSequenceComplete += OnSequenceDone;

			if ( m_ElecticityController != null )
				m_ElecticityController.SetEnabled( true );

			// Starts the voice clips after the given delay; true selects the incoming follow-up
			// line.
			m_SFXDelayCoroutine = new StoppableCoroutine( this, PlayBossIncomingSFX( bossName, true, delay ) );

			// UV rectangle and scale come from the shared portrait render texture, so the mesh
			// shows only the boss icon.
			m_RobotSprite.mesh.uv = m_PortraitCapture.GetIconUV( eIconType.BOSS );
			m_RobotSprite.transform.localScale = m_PortraitCapture.GetIconSize( eIconType.BOSS );
			m_BossOutline.Render();
			// The localized string is a format whose {0} receives the upper-cased boss name, e.g.
			// "{0} APPROACHES" with "grim" gives "GRIM APPROACHES".
			m_Text.UpdateText( string.Format( LocalizationManager.Instance.GetLocalizedString( localizedKey ), bossName.ToUpper() ) );
			m_TextOutline.Render();
		}

		/// <summary>
		/// Variant with no delay: overrideText shows the upper-cased boss name itself instead of
		/// the localized format, and bossDefeated switches the follow-up voice line to the defeated
		/// one.
		/// </summary>
		public void BeginSequence(string bossName, string localizedKey, System.Action onSequenceComplete = null, bool overrideText = false, bool playAudio = true, bool bossDefeated = false)
		{
			m_CurrentState = eAnimationStates.BOSS_INCOMING;
			m_EndDelay = 1;
            gameObject.SetActive(true);
			ResetTimeline();

			if (m_OnIntroSequenceStart != null)
				m_OnIntroSequenceStart();

			base.BeginSequence(bossName, localizedKey, onSequenceComplete, 0);

			m_OnSequenceComplete += OnSequenceDone;

			if ( m_ElecticityController != null )
				m_ElecticityController.SetEnabled(true);

			ToggleBackgroundColorLerp(false);

            m_SFXDelayCoroutine = new StoppableCoroutine(this, PlayBossIncomingSFX(bossName, !bossDefeated, 0));

			m_RobotSprite.mesh.uv = m_PortraitCapture.GetIconUV( eIconType.BOSS );
			m_RobotSprite.transform.localScale = m_PortraitCapture.GetIconSize( eIconType.BOSS );
			m_BossOutline.Render();

			if (overrideText)
				m_Text.UpdateText( bossName.ToUpper());
			else
			{
				m_Text.UpdateText(string.Format(LocalizationManager.Instance.GetLocalizedString(localizedKey), bossName.ToUpper()));
			}

			m_TextOutline.Render();		
		}

		/// <summary>
		/// Shows the supplied text in culture-aware upper case and plays the defeat voice before
		/// the boss-name voice. It adds no OnSequenceDone, so no completion time is stamped and
		/// m_CurrentState keeps BOSS_INTRO after the sequence ends.
		/// </summary>
		public void BeginIntroductionSequence( string bossName, string text, System.Action onSequenceComplete = null, float delay = 0f )
		{
			m_CurrentState = eAnimationStates.BOSS_INTRO;
			m_EndDelay = 1;
			gameObject.SetActive( true );

			ResetTimeline();

			// The key is empty because the text is supplied directly below.
			base.BeginSequence( bossName, string.Empty, onSequenceComplete, delay );

			m_SFXDelayCoroutine = new StoppableCoroutine( this, PlayIntroBossSFX( bossName, true, delay ) );

			m_RobotSprite.mesh.uv = m_PortraitCapture.GetIconUV( eIconType.BOSS );
			m_RobotSprite.transform.localScale = m_PortraitCapture.GetIconSize( eIconType.BOSS );

			// True sets OverrideDisable on every background panel, so their color lerping is
			// switched off for the intro.
			ToggleBackgroundColorLerp( true );

			m_BossOutline.Render();
			m_Text.UpdateText(text.ToCultureUpper());
			m_TextOutline.Render();
		}

		protected override void Update()
		{
			base.Update();

			// Ticks the base-panel delay; its m_OnDone starts the base sequence once the delay
			// elapses.
			if (m_BasePanelDelayTimer != null)
			{
				m_BasePanelDelayTimer.Update();
			}
		}

		/// <summary>
		/// Begins the banner animation for Decepticon base incoming
		/// </summary>
		public void BeginBaseIncomingSequence()
		{
			m_CurrentState = eAnimationStates.BASE_DETECTED;
			m_EndDelay = 1;
            gameObject.SetActive(true);
			ResetTimeline();

			var clip = AudioManager.Instance.FindSFX(BASE_INCOMING_SFX);
			if (clip != null)
				AudioManager.Instance.PlaySFX(clip);

			ToggleBackgroundColorLerp(false);

			PlayBaseSequence(m_BaseIncomingLocalizedKey);
		}

		/// <summary>
		/// Begins the banner animation, plays sound effects and music ducking for destroyed Decepticon base
		/// </summary>
		public void BeginBaseDestroyedSequence()
		{
            // m_CurrentState is not set here; CheckForBaseDestroyed sets BASE_DESTROYED before it
            // calls or schedules this method.
            gameObject.SetActive(true);
			ResetTimeline();

			var clip = AudioManager.Instance.FindSFX(BASE_DESTROYED_SFX);
			if (clip != null)
				AudioManager.Instance.PlaySFX(clip, BASE_DESTROYED_VOC_DELAY);

			// The jingle plays only when SFX is unmuted and its volume is above zero, and it ducks
			// the music to 0.2 while it plays.
			if (m_BaseDestroyedJingle != null && !AudioManager.Instance.IsSFXMuted && AudioManager.Instance.SFXVolume > 0)
				AudioManager.Instance.PlaySFXWithMusicDucking(m_BaseDestroyedJingle, MUSIC_DUCKING_VOLUME, 2f);

			ToggleBackgroundColorLerp(true);

			m_EndDelay = 0;

			PlayBaseSequence(m_BaseDestroyedLocalizedKey);
		}

		/// <summary>
		/// True only if the state has completed before and no more than the window has passed
		/// since. E.g. with a completion at 10.0 and the default 5: at 14.5 the gap is 4.5, giving
		/// true; at 15.1 it gives false. A state that has never completed gives false.
		/// </summary>
		public bool HasActionFiredRecently(eAnimationStates stateToCheck, float animationAcceptedWaitTime = ACTION_TIME_FRAME_DURATION)
		{
			bool actionHasFired = false;
			if (m_TimeSinceActionFired.ContainsKey(stateToCheck))
			{
				actionHasFired = Time.time - m_TimeSinceActionFired[stateToCheck] <= animationAcceptedWaitTime;
			}

			return actionHasFired;
		}

		protected override void OnSequenceComplete()
		{
			base.OnSequenceComplete();
            // Hides the panel once the base completion work has run.
            gameObject.SetActive(false);
		}

		/// <summary>
		/// The boss clip (e.g. "Big Boss" looks up TBBO_VOC_BigBoss) plays first, and the follow-up
		/// line is delayed by that clip's length so the two play back to back. If no boss clip is
		/// found, neither clip plays.
		/// </summary>
		IEnumerator PlayBossIncomingSFX(string bossName, bool playIncomingSFX, float delay)
		{
			yield return new WaitForSeconds(delay);

			bossName = bossName.Replace(" ", string.Empty);
			var clip = AudioManager.Instance.FindSFX(string.Format(DECEPTICON_SFX_FORMAT, bossName));
			if (clip != null)
			{
				AudioManager.Instance.PlaySFX(clip);

				if (playIncomingSFX)
					AudioManager.Instance.PlayDelayedSFX(INCOMING_SFX_KEY, clip.length);
				else
					AudioManager.Instance.PlayDelayedSFX(DEFEATED_SFX_KEY, clip.length);
			}
		}

		IEnumerator PlayIntroBossSFX( string bossName, bool playDefeatSFX, float delay )
		{
			yield return new WaitForSeconds( delay );

			AudioClip clip = AudioManager.Instance.FindSFX( DEFEAT_SFX_KEY );
			// Reuses delay to hold the defeat clip's length, or 0 if there is none, so the
			// boss-name clip starts when the defeat clip ends.
			delay = clip != null ? clip.length : 0f;

			if (playDefeatSFX)
				AudioManager.Instance.PlaySFX(clip, 0);

			bossName = bossName.Replace( " ", string.Empty );
			clip = AudioManager.Instance.FindSFX( string.Format( DECEPTICON_SFX_FORMAT, bossName ) );

			if ( clip != null )
			{
				AudioManager.Instance.PlayDelayedSFX( clip, delay );
			}
		}

		/// <summary>
		/// Shared by both base banners; it passes the localized key where the base expects a boss
		/// name and shows the logo icon instead of a portrait.
		/// </summary>
		void PlayBaseSequence(string localizedKey)
		{
			base.BeginSequence(localizedKey, string.Empty, null, 0);

			m_OnSequenceComplete += OnSequenceDone;

			if (m_ElecticityController != null)
				m_ElecticityController.SetEnabled(true);

			m_RobotSprite.mesh.uv = m_PortraitCapture.GetIconUV( eIconType.DECEPTICON_LOGO );
			m_RobotSprite.transform.localScale = m_PortraitCapture.GetIconSize( eIconType.DECEPTICON_LOGO );
			m_BossOutline.Render();
			// string.Format runs with no arguments, so a {0} placeholder in this localized text
			// would throw a FormatException.
			m_Text.UpdateText( string.Format( LocalizationManager.Instance.GetLocalizedString( localizedKey ) ));
			m_TextOutline.Render();
		}

		void OnSequenceDone()
		{
			if (m_ElecticityController != null)
				m_ElecticityController.SetEnabled(false);

			if ( m_OnSequenceEnd != null )
			{
				// The field is cleared before invoking, so a callback that registers a new end
				// action for the next sequence keeps it.
				System.Action callback = m_OnSequenceEnd;
				m_OnSequenceEnd = null;
				callback();
			}

			// Records when this state finished, for HasActionFiredRecently, then returns to NONE.
			if (!m_TimeSinceActionFired.ContainsKey(m_CurrentState))
			{
				m_TimeSinceActionFired.Add(m_CurrentState, Time.time);
			}

			m_TimeSinceActionFired[m_CurrentState] = Time.time;
			m_CurrentState = eAnimationStates.NONE;
		}

		void OnBaseDestroyedSequenceDone()
		{
			PlayerCar localPlayerCar = InGameServiceLocator.Instance.GetService<PlayerCar>();
		}

		void CheckForBaseDestroyed(ScoreEvent scoreEvent)
		{
			if (scoreEvent.Type == ScoreController.eScoreType.BASE_DESTROY)
			{
                // Activated first because an inactive object gets no Update, so the delay timer
                // would never tick.
                gameObject.SetActive(true);
				ResetTimeline();
				m_CurrentState = eAnimationStates.BASE_DESTROYED;
				// A positive delay defers the banner through the timer; zero or less shows it at
				// once.
				if (m_DelayBaseDestroyed > 0)
				{
					m_BasePanelDelayTimer.Start(m_DelayBaseDestroyed);
					m_BasePanelDelayTimer.m_OnDone = BeginBaseDestroyedSequence;
				}
				else
				{
					BeginBaseDestroyedSequence();
				}
			}
		}

		void OnSegmentSpawned(int length, Segment segment, GameObject root)
		{
			// Reacts only to the entry segment of a base biome.
			if (segment.m_Biome == eBiomeId.BASE && segment.m_TransitionType == GameModeState.eTransitionState.ENTRY)
			{
                gameObject.SetActive(true);
				ResetTimeline();
				if (m_DelayBaseIncoming > 0)
				{
					m_BasePanelDelayTimer.Start(m_DelayBaseIncoming);
					m_BasePanelDelayTimer.m_OnDone = BeginBaseIncomingSequence;
				}
				else
				{
					BeginBaseIncomingSequence();
				}
			}
		}

		void OnDestroy()
		{
			GameEventDispatcher.RemoveEventHandler<ScoreEvent>(CheckForBaseDestroyed);
			if (m_SFXDelayCoroutine != null)
			{
				m_SFXDelayCoroutine.Stop();
				m_SFXDelayCoroutine = null;
			}
		}

		/// <summary>
		/// Passing true disables lerping on every listed panel; false lets them lerp again.
		/// </summary>
		void ToggleBackgroundColorLerp( bool disable )
		{
			for ( int i = 0; i < m_BackgroundLerpingPanels.Count; i++ )
			{
				m_BackgroundLerpingPanels[i].OverrideDisable = disable;
			}
		}

		/// <summary>
		/// Evaluating at time 0 applies the first-frame pose, then Stop leaves the timeline halted
		/// at its start.
		/// </summary>
		void ResetTimeline()
		{
			m_Timeline.time = 0;
			m_Timeline.Evaluate();
			m_Timeline.Stop();
		}
	}
}
