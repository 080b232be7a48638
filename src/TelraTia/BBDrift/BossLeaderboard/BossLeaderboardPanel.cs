using TelraTia.BBDrift.BossProgression;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.TextUtilities;
using TelraTia.BBDrift.Timeline;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using BossData = TelraTia.BBDrift.BossProgression.BossData;

namespace TelraTia.BBDrift.BossLeaderboard
{
	/// <summary>
	/// This class controls the display panel for players viewing the list of bosses.
	/// The look and feel of each state is driven by timeline sequences.
	/// </summary>
	public class BossLeaderboardPanel : MonoBehaviour
	{
		/// <summary>
		/// Example: a boss named "Drake" uses the sprite "Drake_Portrait".
		/// </summary>
		private const string PORTRAIT_SPRITE_FORMAT   = "{0}_Portrait";
		private const string OPENED_CRATE_SPRITE_A    = "Leaderboard_CrateA_Opened";
		private const string OPENED_CRATE_SPRITE_B    = "Leaderboard_CrateB_Opened";
		private const string OPENED_CRATE_SPRITE_C    = "Leaderboard_CrateC_Opened";
		private const string OPENED_CRATE_SPRITE_LOGO = "Leaderboard_CrateLogo_Opened";

		[SerializeField] private PlayableDirector  m_Director            = null;

		[Header("Static State Sequences")]
		[SerializeField] private PlayableAsset     m_InactiveState        = null;
		[SerializeField] private PlayableAsset     m_ActiveState          = null;
		[SerializeField] private PlayableAsset     m_DefeatedState        = null;

		[Header("Transition Sequences")]
		[SerializeField] private PlayableAsset     m_ToDefeatedState      = null;
		[SerializeField] private PlayableAsset     m_ToDefeatedTransition = null;
		[SerializeField] private PlayableAsset     m_ToNextActiveTransition = null;

		[Header("Timeline Variables")]
		[SerializeField] private bool              m_Animating            = false;
		/// <summary>
		/// Holds last frame's value of m_Animating, used to detect its falling edge.
		/// </summary>
		private bool                               m_WasAnimating         = false;

		[Header("Display Info")]
		[SerializeField] private AlriLix       m_Portrait             = null;
		[Space]
		[SerializeField] private BoundedText       m_BossName             = null;
		[SerializeField] private TextMeshPro       m_Points               = null;
		[SerializeField] private BoundedText       m_Quote                = null; // shown when active
		[SerializeField] private BoundedText	   m_FullSizeQuote		  = null; // shown when inactive
		[Space]
		[SerializeField] private TextOutline       m_BossNameOutline      = null;
		[SerializeField] private TextOutline       m_QuoteOutline         = null;
		[Space]
		[SerializeField] private ColorLerpInfo[]   m_ColorLerps           = null;
		[SerializeField] private MultiColorRampInitilizer m_RampInitializer = null;

		[SerializeField] private AlriLix m_CrateSpriteA = null;
		[SerializeField] private AlriLix m_CrateSpriteB = null;
		[SerializeField] private AlriLix m_CrateSpriteC = null;
		[SerializeField] private AlriLix m_CrateLogoSprite = null;
		[SerializeField] private AlriLix m_CrateGlowSprite = null;

		private BossData                           m_Data                 = null;
		private BossData.eBossState                m_DisplayState;

		private System.Action m_TimelineSequenceComplete;

		public BossData Data { get { return m_Data; } }

		private void Update()
		{
			// m_Animating is a serialized flag driven by the timeline. Completion fires once, on
			// the frame it drops from true to false, so a sequence that never toggles it never
			// completes.
			if (!m_Animating && m_WasAnimating)
			{
				SequenceComplete();
			}
			m_WasAnimating = m_Animating;
		}

		/// <summary>
		/// Initialize the displayable panel with boss data.
		/// </summary>
		/// <param name="bossData">Boss data.</param>
		/// <param name="showPreviousState">If set to <c>true</c> the previous state is displayed.</param>
		public void Initialize(BossData bossData, bool showPreviousState = false)
		{
			m_Data = bossData;
			if (m_Data != null)
			{
				// With showPreviousState the panel starts from the state before the last change,
				// so a transition can then play toward the current one. A null bossData keeps the
				// old display state, and UpdateVisuals draws nothing.
				m_DisplayState = showPreviousState ? m_Data.PreviousState : m_Data.State;
			}
			UpdateVisuals();
		}

		/// <summary>
		/// Plays the defeated sequence so we can see the crate being defeated by the player.
		/// </summary>
		/// <param name="onDone">Callback when the sequence is completed.</param>
		public void PlayDefeatedSequence(System.Action onDone = null)
		{
			// Only one completion callback is held. Starting another sequence before this one
			// finishes replaces it, and the replaced callback never runs.
			m_TimelineSequenceComplete = onDone;
			SetupDefeatedColorLerp();
			Play(m_ToDefeatedTransition);
		}

		/// <summary>
		/// Plays the active sequence so we can see the boss panel fading into next boss state.
		/// </summary>
		/// <param name="onDone">Callback when the sequence is completed.</param>
		public void PlayNextActiveSequence(System.Action onDone = null)
		{
			m_TimelineSequenceComplete = onDone;
			SetupActiveColorLerp();
			Play(m_ToNextActiveTransition);
		}

		/// <summary>
		/// Updates the display state without refreshing the data in the BossDataManager.
		/// </summary>
		/// <param name="displayState">Display state.</param>
		public void UpdateDisplayState(BossData.eBossState displayState)
		{
			m_DisplayState = displayState;
			UpdateVisuals();
		}

		/// <summary>
		/// Sets the pre-defeated state.
		/// </summary>
		public void SetPreDefeatedState()
		{
			// Crate sprites are forced open here even if the display state is not DEFEATED yet.
			UpdateCrateVisuals(true);
			SetupDefeatedColorLerp();
			Play(m_ToDefeatedState);
		}

		/// <summary>
		/// Updates the visuals.
		/// </summary>
		private void UpdateVisuals()
		{
			if (m_Data != null)
			{
				UpdateBossPortrait();
				UpdateBossName();
				UpdateQuote();
				UpdatePoints();
				UpdateStaticState();
				UpdateCrateVisuals();
				UpdateCrateRamp();
			}
		}

		/// <summary>
		/// Updates the boss portrait.
		/// </summary>
		private void UpdateBossPortrait()
		{
			if (m_Data != null)
			{
				m_Portrait.SwitchSprite(string.Format(PORTRAIT_SPRITE_FORMAT, m_Data.BossName));
			}
		}

		/// <summary>
		/// Updates the name of the boss.
		/// </summary>
		private void UpdateBossName()
		{
			if (m_Data != null)
			{
				m_BossName.UpdateText(m_Data.LocalizedBossName.ToUpper());
				// Rendered after the text changes so the outline matches the new name.
				m_BossNameOutline.Render();
			}
		}

		/// <summary>
		/// Updates the quote.
		/// </summary>
		private void UpdateQuote()
		{
			if (m_Data != null)
			{
				// Both quote objects are hidden first so exactly one ends up active. The choice
				// follows m_Data.State, not m_DisplayState.
				m_Quote.gameObject.SetActive(false);
				m_FullSizeQuote.gameObject.SetActive(false);
				if (m_Data.State == BossData.eBossState.ACTIVE || m_Data.State == BossData.eBossState.DEFEATED)
				{
					m_Quote.gameObject.SetActive(true);
					m_Quote.UpdateText(TextFormatHelper.ToCultureUpper(m_Data.LocalizedQuoteText));
				}
				else
				{
					m_FullSizeQuote.gameObject.SetActive(true);
					m_FullSizeQuote.UpdateText(TextFormatHelper.ToCultureUpper(m_Data.LocalizedQuoteText));
				}
				m_QuoteOutline.Render();
			}
		}

		/// <summary>
		/// Updates the points.
		/// </summary>
		private void UpdatePoints()
		{
			// Example: 1250 points with a factor of 0.1 shows "125". The "#" format rounds to a
			// whole number and prints an empty string when the result is 0.
			float points = m_Data.Points * Singleton<ConfigLoader>.Instance.ScoreConfig.ScoreFactor;
			m_Points.text = points.ToString("#");
		}

		/// <summary>
		/// Updates the state of the panel...playing the timeline sequence associated with
		/// the state we're displaying.  Example: SetupInactiveColorLerp() and 
		/// Play(m_InactiveState) are the two operations needed to display the Inactive state.
		/// </summary>
		private void UpdateStaticState()
		{
			// States outside these three play no sequence and leave the color lerps as they were.
			switch (m_DisplayState)
			{
				case BossData.eBossState.INACTIVE:
					SetupInactiveColorLerp();
					Play(m_InactiveState);
					break;

				case BossData.eBossState.ACTIVE:
					SetupActiveColorLerp();
					Play(m_ActiveState);
					break;

				case BossData.eBossState.DEFEATED:
					SetupDefeatedColorLerp();
					Play(m_DefeatedState);
					break;
			}
		}

		/// <summary>
		/// Updates the crate ramp.
		/// </summary>
		private void UpdateCrateRamp()
		{
			m_RampInitializer.SetProfile(m_Data.BossName, true);
		}

		/// <summary>
		/// Updates the crate visuals.
		/// </summary>
		private void UpdateCrateVisuals(bool forcedOpened = false)
		{
			// This only moves the sprites to the opened look. With a false flag and any other
			// state, nothing is changed.
			if (forcedOpened || m_DisplayState == BossData.eBossState.DEFEATED)
			{
				if (m_CrateSpriteA != null)
				{
					m_CrateSpriteA.SwitchSprite(OPENED_CRATE_SPRITE_A);
				}

				if (m_CrateSpriteB != null)
				{
					m_CrateSpriteB.SwitchSprite(OPENED_CRATE_SPRITE_B);
				}

				if (m_CrateSpriteC != null)
				{
					m_CrateSpriteC.SwitchSprite(OPENED_CRATE_SPRITE_C);
				}

				if (m_CrateLogoSprite != null)
				{
					m_CrateLogoSprite.SwitchSprite(OPENED_CRATE_SPRITE_LOGO);
				}

				if (m_CrateGlowSprite != null)
				{
					m_CrateGlowSprite.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Plays the timeline sequence while enabling the RenderOnUpdate of the Outlines
		/// so the BossName and Quote Outlines can animate during this time.
		/// </summary>
		/// <param name="playable">Playable.</param>
		private void Play(PlayableAsset playable)
		{
			if (m_Director != null && playable != null)
			{
				// Hold keeps the last frame on screen after the sequence ends, so a static state
				// stays displayed. Outlines re-render every update until SequenceComplete turns
				// this off. With no director or asset, nothing plays and the flags keep their
				// values.
				m_Director.Play(playable, DirectorWrapMode.Hold);
				m_BossNameOutline.RenderOnUpdate = true;
				m_QuoteOutline.RenderOnUpdate = true;
			}
		}

		/// <summary>
		/// Called when a timeline sequence completes.
		/// </summary>
		private void SequenceComplete()
		{
			if (m_TimelineSequenceComplete != null)
			{
				// The callback is cleared before it is invoked, so it runs once and a new callback
				// set from inside it is kept.
				System.Action cb = m_TimelineSequenceComplete;
				m_TimelineSequenceComplete = null;
				cb();
			}

			m_BossNameOutline.RenderOnUpdate = false;
			m_QuoteOutline.RenderOnUpdate = false;
		}

		/// <summary>
		/// Sets up the inactive color lerp.
		/// Example: Since we're processing an individual color lerp per Serialized object
		/// we're only selecting two colors that are representative of the state display.
		/// Here we set all color to the inactive coolor (same color on both the start and
		/// end states of the lerp to produce no lerp at all.
		/// </summary>
		private void SetupInactiveColorLerp()
		{
			if (m_ColorLerps != null)
			{
				for (int i = 0; i < m_ColorLerps.Length; i++)
				{
					m_ColorLerps[i].SetLerp(m_ColorLerps[i].InactiveColor, m_ColorLerps[i].InactiveColor);
				}
			}
		}

		/// <summary>
		/// Sets up the active color lerp.
		/// </summary>
		private void SetupActiveColorLerp()
		{
			if (m_ColorLerps != null)
			{
				for (int i = 0; i < m_ColorLerps.Length; i++)
				{
					// Lerps from the inactive color up to the active one.
					m_ColorLerps[i].SetLerp(
						m_ColorLerps[i].InactiveColor,
						m_ColorLerps[i].ActiveColor
					);
				}
			}
		}

		/// <summary>
		/// Sets up the defeated color lerp.
		/// </summary>
		private void SetupDefeatedColorLerp()
		{
			if (m_ColorLerps != null)
			{
				for (int i = 0; i < m_ColorLerps.Length; i++)
				{
					// Starts from the active color, so the defeated sequence assumes the panel was
					// showing the active look.
					m_ColorLerps[i].SetLerp(
						m_ColorLerps[i].ActiveColor,
						m_ColorLerps[i].DefeatedColor
					);
				}
			}
		}

		/// <summary>
		/// Color lerp info that is used by the class for interpolating between the colors.
		/// </summary>
		[System.Serializable]
		public struct ColorLerpInfo
		{
			public TimelineColorLerp ColorLerp;
			public Color InactiveColor;
			public Color ActiveColor;
			public Color DefeatedColor;

			/// <summary>
			/// Sets the starting and ending lerp.
			/// </summary>
			/// <param name="start">Start.</param>
			/// <param name="end">End.</param>
			public void SetLerp(Color start, Color end)
			{
				if (ColorLerp != null)
				{
					// ColorLerp is a reference type, so the colors reach the component even when
					// this struct is used as a copy. Entries with no ColorLerp are skipped.
					ColorLerp.StartColor = start;
					ColorLerp.EndColor = end;
				}
			}
		}
	}
}
