/*
 * Runs the continue popup shown after a defeat, which offers backup characters that revive the run
 * in one of three ways: for free during the first-time tutorial, by watching an ad, or by spending
 * hard currency. OnViewLoaded reads the run data and flags from its parameters, and
 * SetAvailablePortraits builds the portrait list and binds each panel to one of three click
 * handlers. OnViewOpened waits out the intro animation before StartCountdown enables the panels
 * and starts the timeout, which triggers CLOSE when it expires. Every successful choice ends in
 * Continue, which triggers REVIVE_PLAYER. Update drives the countdown visuals and the ad, delay
 * and outro timers.
 */
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.GameScene;
using TelraTia.BBDrift.PlayerInsights;
using TelraTia.SeededRandom;
using static TelraTia.BBDrift.CarUtilities;
using System;
using System.Collections.Generic;
using System.Linq;
using Budge.Advertisements;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = TelraTia.SeededRandom.Random;
using TelraTia.BBDrift.Common;
using UnityEngine.Playables;

namespace TelraTia.BBDrift.GameOver
{
	/// <summary>
	/// Implements ISeed: SeedRandom and GetSeedOffset at the end provide the seeded generator used
	/// to pick portraits at random.
	/// </summary>
	public class GameOverContinuePopupView : View, ISeed
	{
		private const string GAME_OVER_CONTINUE_LOCATION = "GameOver_Continue";
		private const string TIME_FORMAT = "{0}:{1}";
		private const string CLIP_SHADER_KEY = "_ClipMinMax";
		private const string AD_LOCATION = "CALL_FOR_BACKUP";
		/// <summary>
		/// Seconds after an ad starts before the anti-block button is enabled; firing that button
		/// takes the same OnAdFail path as a reported failure.
		/// </summary>
		private const float AD_TIMER_DURATION = 5f;
		/// <summary>
		/// OnAdFail increments the failure count; at this count SetAvailablePortraits stops
		/// offering ad continues and binds the panels to hard currency instead.
		/// </summary>
		private const int MAX_AD_FAIL_COUNT = 2;

		[SerializeField] private UIButton m_SkipTimerButton;

		[Header("Countdown")]
        [SerializeField] private GameObject m_TimerParent;
		[SerializeField] private GameObject m_CountdownCursor;
		[SerializeField] private Transform m_CountdownStart, m_CountdownEnd;
		[SerializeField] private Material m_CountdownFill;
		[SerializeField] private TextMeshPro m_CountdownText;

		[Space, SerializeField] private PlayableDirector m_IntroAnimation;
		[SerializeField] private PlayableDirector m_OutroAnimation;
		[SerializeField] private PlayableDirector m_TimerOutroAnimation;

		[SerializeField] private GameObject m_HaveMoreAutobotsText;
		[SerializeField] private GameObject m_CallForBackupText;

		[SerializeField] private GameObject m_UpsellPanel;

		[SerializeField] private ScaleToAspectRatio m_Scaler;
		[SerializeField] private BackupCharacterPanel[] m_CharacterPanels;
		[SerializeField] private ContinueFTUXHandler m_FTUXHandler;

		[SerializeField] private GameObject m_WatchAdTitle;

		[SerializeField] private GameObject m_HardCurrencyCounter;

		[SerializeField] private UIButton m_AntiBlockButton;

		/// <summary>
		/// Zero-length until WatchAdClicked starts it with AD_TIMER_DURATION; Update ticks it every
		/// frame.
		/// </summary>
		private BBDriftTimer m_AdTimer = new BBDriftTimer(0f);
		private int m_AdFailCount;

		/// <summary>
		/// Added to the scaler position in OnViewLoaded when no call-for-backup character exists,
		/// and subtracted in Update once the upsell outro ends, so the two must stay paired.
		/// </summary>
		private readonly Vector3 NO_AVAILABLE_BACKUP_PANEL_OFFSET = new Vector3(0, -40, 0);

		private int HardCurrencyCost
		{
			get
			{
				// Without run data there is no KO count to index by, so -1 is returned.
				if (m_InGameRunData == null)
				{
					return -1;
				}

				// The index is the number of KO'd characters minus one, minus one more if the free
				// continue was used, then clamped to the last cost entry. Example: 3 KO'd with a
				// used free continue gives index 1; 5 KO'd with a two-entry table clamps to index
				// 1.
				int characterIndex = m_InGameRunData.PreviouslyKOdCharacters.Length - 1;

				if (m_UsedFreeContinue)
				{
					characterIndex--;
				}
				characterIndex = Mathf.Min(Singleton<GameOverDataManager>.Instance.Data.ContinueHardCurrencyCosts.Length - 1, characterIndex);
				return Singleton<GameOverDataManager>.Instance.Data.ContinueHardCurrencyCosts[characterIndex];
			}
		}

		private GameOverPopupView.GameOverData m_InGameRunData;
		private BBDriftTimer m_TimeoutTimer;
		private Random m_Random;

		private Transform m_FreeContinueHintAnchor;
		private BBDriftTimer m_DelayTimer;

		private bool m_ShowUpsellOnSkip;
		private bool m_WaitingForOutroAnimation;
		private bool m_UsedFreeContinue;
		private bool m_FirstLoopDefeat;

		private eCars? m_CurrentCharacter;
		private AdvertisementCallbacks m_AdvertisementCallbacks;

		protected override void Awake()
		{
			base.Awake();

			// Expiry triggers CLOSE, ending the popup without a revive. SetAvailablePortraits
			// later resets StartTime and may halve it.
			m_TimeoutTimer = new BBDriftTimer(Singleton<GameOverDataManager>.Instance.Data.ContinueCountdownDuration);
			m_TimeoutTimer.m_OnDone = () =>
			{
				FlowManager.Instance.TriggerAction("CLOSE");
			};

			// Panels stay unclickable until StartCountdown runs after the intro animation.
			for (int i = 0; i < m_CharacterPanels.Length; i++)
			{
				m_CharacterPanels[i].SetButtonActive(false);
			}

			m_SkipTimerButton.SetEnabled(false);
			m_SkipTimerButton.CancelButton();

			// Stays disabled until EnableAntiBlockButton runs when the ad timer ends.
			m_AntiBlockButton.m_IsEnabled = false;
			m_AntiBlockButton.CancelButton();
			m_AntiBlockButton.ButtonFiredResponse += OnAdFail;

			// Stays registered until StartClosingSequence unregisters it.
			BudgeInternetReachability.Instance.RegisterCallback(OnInternetChanged);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Releases ad callbacks still pending if the view is destroyed before OnViewClosed
			// clears them.
			if (m_AdvertisementCallbacks != null)
			{
				m_AdvertisementCallbacks.CleanCallbacks();
				m_AdvertisementCallbacks = null;
			}
		}

		private void Update()
		{

			AdjustTimeoutAndVisual();
			m_AdTimer.Update();

			if (m_DelayTimer != null)
			{
				m_DelayTimer.Update();
			}

			// SkipTimerClicked sets this flag when no backup is offered. Once the outro reads
			// Paused, the portraits are swapped for the upsell panel and the offset is removed.
			// The skip handler is re-attached so a second press speeds the timer, and the intro
			// replays to bring in the new content.
			if (m_WaitingForOutroAnimation && m_OutroAnimation.state == PlayState.Paused)
			{
				m_HaveMoreAutobotsText.SetActive(false);
				for (int i = 0; i < m_CharacterPanels.Length; i++)
				{
					m_CharacterPanels[i].gameObject.SetActive(false);
				}
				m_UpsellPanel.SetActive(true);
				m_Scaler.transform.localPosition -= NO_AVAILABLE_BACKUP_PANEL_OFFSET;
				m_SkipTimerButton.ButtonFiredResponse += SkipTimerClicked;
				m_WaitingForOutroAnimation = false;

				m_IntroAnimation.Play();
			}
		}

		void OnApplicationPause(bool isPaused)
		{
			// On resume, portraits are rebuilt with the current reachability, since it may have
			// changed while the app was paused.
			if (!isPaused) {
				OnInternetChanged(BudgeInternetReachability.Instance.IsInternetReachable);
			}
		}

		public override void OnViewLoaded(Dictionary<string, object> parameters)
		{
			// SetAvailablePortraits below reads the run data without a null check, so callers must
			// pass this key.
			if (parameters.ContainsKey("IN_GAME_RUN_DATA_KEY"))
			{
				m_InGameRunData = (GameOverPopupView.GameOverData)parameters["IN_GAME_RUN_DATA_KEY"];
				SeedRandom(m_InGameRunData.ParentRandom);
			}

			if (parameters.ContainsKey("FREE_CONTINUE_USED_KEY"))
			{
				m_UsedFreeContinue = (bool)parameters["FREE_CONTINUE_USED_KEY"];
			}

			if (parameters.ContainsKey("FIRST_LOOP_DEFEAT"))
			{
				m_FirstLoopDefeat = (bool)parameters["FIRST_LOOP_DEFEAT"];
			}

			m_Scaler.Refresh();

			// Clip range wide enough to show the whole fill bar until AdjustTimeoutAndVisual
			// starts narrowing it.
			Vector4 fillRatio = new Vector4(-2000, 2000, 0, 0);
			m_CountdownFill.SetVector(CLIP_SHADER_KEY, fillRatio);

			SetAvailablePortraits();

			// SetAvailablePortraits sets this flag when no call-for-backup character exists, so it
			// must run before this check.
			if (m_ShowUpsellOnSkip)
			{
				m_Scaler.transform.localPosition += NO_AVAILABLE_BACKUP_PANEL_OFFSET;
			}

			base.OnViewLoaded(parameters);
		}

		protected override void OnViewOpened()
		{
			base.OnViewOpened();
					
			// The delay equals the intro length, so panels and countdown start only after the
			// intro has played.
			m_DelayTimer = new BBDriftTimer((float)m_IntroAnimation.duration);
			m_DelayTimer.m_OnDone = StartCountdown;
			m_DelayTimer.Start();
			// Before the tutorial free continue has been used the countdown is hidden;
			// StartCountdown then either closes or forces the tutorial continue.
			if (!SaveManager.Instance.FTUXHasUsedFreeContinue)
			{
				TurnTimerOff();
			}
		}

		protected override void OnViewClosed()
		{
			base.OnViewClosed();
			ClearAdCallbacks();
		}

		protected override void OnFocusLost()
		{
			base.OnFocusLost();
			m_TimeoutTimer.Pause();
		}

		protected override void OnFocusGain()
		{
			base.OnFocusGain();
			// Resumes only in timed mode; before the tutorial is done the timeout is never
			// started.
			if (SaveManager.Instance.FTUXHasUsedFreeContinue)
			{
				m_TimeoutTimer.Resume();
			}
		}


		protected override void StartClosingSequence()
		{
			// Both outros play together, and the base closing sequence waits for the longer of the
			// two so neither is cut off.
			m_TimerOutroAnimation.Play();
			m_OutroAnimation.Play();

			float duration = Mathf.Max((float)m_OutroAnimation.duration, (float)m_TimerOutroAnimation.duration);

			m_DelayTimer = new BBDriftTimer(duration);
			m_DelayTimer.m_OnDone = () =>
			{
				base.StartClosingSequence();
			};
			m_DelayTimer.Start();
			BudgeInternetReachability.Instance.UnRegisterCallback(OnInternetChanged);
		}

		void OnInternetChanged(bool isInternetConnected)
		{
			SetAvailablePortraits();
		}

		private void StartCountdown()
		{
			for (int i = 0; i < m_CharacterPanels.Length; i++)
			{
				m_CharacterPanels[i].SetButtonActive(true);
			}
			if (SaveManager.Instance.FTUXHasUsedFreeContinue)
			{
				m_SkipTimerButton.SetEnabled(true);
				m_SkipTimerButton.ButtonFiredResponse += SkipTimerClicked;
				// After an ad attempt has chosen a character, the timeout is not started here;
				// OnAdFail resumes it instead.
				if (!m_CurrentCharacter.HasValue)
				{
					m_TimeoutTimer.Start();
				}
			}
			else if (m_FirstLoopDefeat || m_FreeContinueHintAnchor == null)
			{
				// The first loop's defeat by Megatron, or a defeat before a second character: no backup to call yet, on to the game over
				FlowManager.Instance.TriggerAction("CLOSE");
			}
			else
			{
				//Its just easier to force the player through the tutoiral if they havent used it yet
				m_FTUXHandler.StartForcedContinue(m_FreeContinueHintAnchor);
			}
		}

		/// <summary>
		/// With no backup offered, the first press plays the outro that leads to the upsell in
		/// Update. Otherwise the handler unhooks itself and sets the timeout's LocalScale to 10 so
		/// it reaches CLOSE sooner.
		/// </summary>
		private void SkipTimerClicked()
		{
			if (m_ShowUpsellOnSkip)
			{
				m_SkipTimerButton.ButtonFiredResponse -= SkipTimerClicked;
				m_WaitingForOutroAnimation = true;
				m_OutroAnimation.Play();
				m_ShowUpsellOnSkip = false;
			}
			else
			{
				m_SkipTimerButton.ButtonFiredResponse -= SkipTimerClicked;
				m_TimeoutTimer.LocalScale = 10f;			
			}
		}
		private void EnableAntiBlockButton()
		{
			m_AntiBlockButton.m_IsEnabled = true;
		}
		private void SpendHardCurrencyClicked(eCars character)
		{
			// Locked characters are ignored. With enough funds the character is recorded, the cost
			// spent and the run revived. Otherwise the timeout pauses and the gem pack upsell
			// opens for that cost.
			if (SingletonComponent<PlayerCarsDataManager>.Instance.HasUnlockedCharacter(character))
			{
				int cost = HardCurrencyCost;
				if (PlayerFunds.GetAmount<HardCurrency>() >= cost)
				{
					GameOverController.CharacterCalledForBackup = character;
					PlayerFunds.SpendCurrency<HardCurrency>(GAME_OVER_CONTINUE_LOCATION, cost);
					m_TimeoutTimer.Pause();

					Singleton<PlayerProfile>.Instance.CurrentPlayerProfile.CallForBackUpGiven = 0;
					Singleton<PlayerProfile>.Instance.SaveProfile();
					Continue();
				}
				else
				{
					m_TimeoutTimer.Pause();
					Singleton<UpsellController>.Instance.ShowGemPacksUpsell(cost);
				}
			}
		}

		private void WatchAdClicked(eCars character)
		{
			// All panels are locked and the timeout paused while the ad runs; OnAdFail unlocks
			// them again.
			for (int i = 0; i != m_CharacterPanels.Length; i++)
			{
				m_CharacterPanels[i].SetButtonActive(false);
			}
			m_TimeoutTimer.Pause();

			m_CurrentCharacter = character;
			// Lets OnAdFail show its error message once for this attempt; OnAdFail clears the
			// flag.
			CharacterSelectView.ShouldShowErrorOnAdFail = true;
			m_AdvertisementCallbacks = new AdvertisementCallbacks();
			m_AdvertisementCallbacks.OnAdFailure += OnAdFail;
            m_AdvertisementCallbacks.OnAdSuccess += OnAdSuccess;

            // Without ads allowed or a preloaded reward, the failure path runs at once instead of
            // showing anything.
            if (AdvertisementUtilities.CanShowAds() && Budge.Advertisements.AdvertisementHelper.IsRewardPreloaded)
            {
                m_AdTimer.Start(AD_TIMER_DURATION);
                m_AdTimer.m_OnDone = EnableAntiBlockButton;

                AudioManager.Instance.OnAdStarted();
                AdvertisementHelper.ShowInterstitial(AD_LOCATION);
            }
            else
            {
                OnAdFail();
            }
		}

		private void FreeContinueClicked(eCars character)
		{
			// Marking the tutorial continue as used switches every later popup to timed mode with
			// ad or currency panels.
			if (SingletonComponent<PlayerCarsDataManager>.Instance.HasUnlockedCharacter(character))
			{
				GameOverController.CharacterCalledForBackup = character;
				m_TimeoutTimer.Pause();
				SaveManager.Instance.FTUXHasUsedFreeContinue = true;

				Singleton<PlayerProfile>.Instance.CurrentPlayerProfile.CallForBackUpGiven = 0;
				Singleton<PlayerProfile>.Instance.SaveProfile();
				m_FTUXHandler.OnContinueSelected();
				Continue();
			}
		}

		private void OnAdFail()
		{
			// At the second failure the rebuild below switches the panels to hard currency, since
			// canShowBackupAd requires fewer than MAX_AD_FAIL_COUNT failures.
			m_AdFailCount++;
			SaveManager.Instance.TriedToShowRewardedAd = true;
			m_TimeoutTimer.Resume();
			if (CharacterSelectView.ShouldShowErrorOnAdFail)
			{
				CharacterSelectView.ShouldShowErrorOnAdFail = false;
				FlowManagerUtility.ShowMessageBox(LocalizationManager.Instance.GetLocalizedString("AD_FAIL_MSG"));
			}
			SetAvailablePortraits();
            // Preloads again so a retry has an ad ready.
            AdvertisementHelper.PreLoadInterstitial(AD_LOCATION);

			for (int i = 0; i != m_CharacterPanels.Length; i++)
			{
				m_CharacterPanels[i].SetButtonActive(true);
			}

			Singleton<PlayerProfile>.Instance.SaveProfile();
		}

		private void OnAdSuccess()
		{
			// Disables the anti-block button so a late press cannot also run OnAdFail after a
			// success.
			m_AntiBlockButton.m_IsEnabled = false;
			SaveManager.Instance.TriedToShowRewardedAd = true;
			// The revive only happens if the character chosen in WatchAdClicked is unlocked; the
			// profile is saved either way.
			if (m_CurrentCharacter.HasValue && SingletonComponent<PlayerCarsDataManager>.Instance.HasUnlockedCharacter(m_CurrentCharacter.Value))
			{
				MissionsUtilities.WatchedRewardedAd();
				Singleton<UpsellController>.Instance.LastBackupAd = System.DateTime.Now;
				GameOverController.CharacterCalledForBackup = m_CurrentCharacter.Value;

				Singleton<PlayerProfile>.Instance.CurrentPlayerProfile.CallForBackUpGiven = 0;
				Continue();
			}
			Singleton<PlayerProfile>.Instance.SaveProfile();
		}

		private void ClearAdCallbacks()
		{
			if (m_AdvertisementCallbacks != null)
			{
				// Both handlers are unsubscribed before CleanCallbacks; OnViewClosed calls this.
				m_AdvertisementCallbacks.OnAdSuccess -= OnAdSuccess;
				m_AdvertisementCallbacks.OnAdFailure -= OnAdFail;
				m_AdvertisementCallbacks.CleanCallbacks();
				m_AdvertisementCallbacks = null;
			}            
		}

		private void Continue(float delay = 0)
		{
			// Unhooks skip so the timer cannot be sped up during the revive.
			m_SkipTimerButton.ButtonFiredResponse -= SkipTimerClicked;
			// Replacing m_DelayTimer means Update stops ticking any earlier delay, such as a
			// pending StartCountdown. With the default zero delay, REVIVE_PLAYER fires on the next
			// Update.
			m_DelayTimer = new BBDriftTimer(delay);
			m_DelayTimer.m_OnDone = () =>
			{
				FlowManager.Instance.TriggerAction("REVIVE_PLAYER");
			};
			m_DelayTimer.Start();
		}

		private void AdjustTimeoutAndVisual()
		{
			// Runs only in timed mode while the timeout is running, so the visuals freeze when it
			// is paused or done.
			if (SaveManager.Instance.FTUXHasUsedFreeContinue && m_TimeoutTimer.IsStarted && !m_TimeoutTimer.IsDone)
			{
				m_TimeoutTimer.Update();

				m_CountdownText.text = FormatTime(m_TimeoutTimer.TimeLeft);

				// The cursor is interpolated between the two anchors by the timer's Ratio. The
				// fill is then clipped between the end anchor's x and the cursor's x, so the bar
				// tracks the cursor.
				m_CountdownCursor.transform.position = Vector3.Lerp(m_CountdownStart.position, m_CountdownEnd.position, m_TimeoutTimer.Ratio);

				Vector4 clip = m_CountdownFill.GetVector(CLIP_SHADER_KEY);
				clip.x = m_CountdownEnd.position.x;
				clip.y = m_CountdownCursor.transform.position.x;
				m_CountdownFill.SetVector(CLIP_SHADER_KEY, clip);
			}
		}

		private void TurnTimerOff()
		{
			m_TimerParent.SetActive(false);
		}

		private string FormatTime(float time)
		{
			// Whole seconds, then two digits of hundredths, truncated: 3.456 gives "3" and
			// (int)45.6 = 45, shown as "3:45".
			string seconds = ((int)time).ToString("0");
			string milliseconds = ((int)((time - Mathf.Floor(time)) * 100)).ToString("00");

			return string.Format(TIME_FORMAT, seconds, milliseconds);
		}

		private void SetAvailablePortraits()
		{
			m_WatchAdTitle.gameObject.SetActive(false);
			m_HardCurrencyCounter.SetActive(false);
			// Collects every character value that was not KO'd this run and is not unlocked; these
			// fill panels only after the call-for-backup list runs out.
			eCars[] allCharacters = (eCars[])Enum.GetValues(typeof(eCars));
			List<eCars> possibleBackupCharacters = new List<eCars>();
			for (int i = 0; i < allCharacters.Length; i++)
			{
				if (!m_InGameRunData.PreviouslyKOdCharacters.Contains(allCharacters[i]))
				{
                    if (!SingletonComponent<PlayerCarsDataManager>.Instance.HasUnlockedCharacter(allCharacters[i])) {
                        possibleBackupCharacters.Add(allCharacters[i]);
                    }
				}
			}

			List<eCars> characterPortraitOthions = new List<eCars>();

            List<eCars> bcList = new List<eCars>(m_InGameRunData.AvailableCallForBackupCharacters);
            // Sorted by descending ranking score, so the highest-ranked call-for-backup character
            // always takes the first panel.
            bcList.Sort((x, y) =>
            {
                return SingletonComponent<PlayerCarsDataManager>.Instance.RankingScore(y).CompareTo(SingletonComponent<PlayerCarsDataManager>.Instance.RankingScore(x));
            });
            // Reset on every rebuild so repeated calls, from an internet change or an ad failure,
            // do not halve the duration more than once.
            m_TimeoutTimer.StartTime = Singleton<GameOverDataManager>.Instance.Data.ContinueCountdownDuration;

			if (bcList.Count > 0)
			{
                characterPortraitOthions.Add(bcList[0]);
                bcList.RemoveAt(0);

				Singleton<PlayerProfile>.Instance.CurrentPlayerProfile.CallForBackUpGiven += 1;
				Singleton<PlayerProfile>.Instance.SaveProfile();
				m_CallForBackupText.SetActive(true);

			}
			else
			{
				// With no call-for-backup character, the countdown is half as long and a skip
				// leads to the upsell.
				m_TimeoutTimer.StartTime /= 2;
				m_ShowUpsellOnSkip = true;
				m_HaveMoreAutobotsText.SetActive(true);
			}

			while ((bcList.Count > 0 || possibleBackupCharacters.Count > 0) && characterPortraitOthions.Count <= m_CharacterPanels.Length)
			{
				// Remaining call-for-backup characters are used before other characters. With a
				// seeded generator each pick is random; without one, picks are taken in list
				// order.
				List<eCars> characterList = bcList.Count > 0 ? bcList : possibleBackupCharacters;
				if (m_Random != null)
				{
					eCars character = characterList[m_Random.Range(0, characterList.Count)];
					characterList.Remove(character);
					characterPortraitOthions.Add(character);
				}
				else
				{
					characterPortraitOthions.Add(characterList[0]);
					characterList.RemoveAt(0);
				}
			}

			// Panels use ad mode under this condition; the ad title also needs CanShowAds,
			// otherwise the hard currency counter is shown.
			bool canShowBackupAd = Singleton<UpsellController>.Instance.IsBackupContinueAd() && m_AdFailCount < MAX_AD_FAIL_COUNT;

            bool shouldShowContinueWatchAd = canShowBackupAd && AdvertisementUtilities.CanShowAds();
			if (shouldShowContinueWatchAd)
			{
				AdvertisementHelper.PreLoadInterstitial(AD_LOCATION);
				Singleton<PlayerProfile>.Instance.CurrentPlayerProfile.OnAdPrompted(AD_LOCATION);
				Singleton<GameStatistics>.Instance.LoopsSinceAdPrompt = 0;

				m_WatchAdTitle.gameObject.SetActive(true);
			}
			else
			{
				m_HardCurrencyCounter.SetActive(true);
			}

			for (int i = 0; i < m_CharacterPanels.Length; i++)
			{
				if (i < characterPortraitOthions.Count)
				{
					// Before the tutorial, every panel offers a free continue. The hint anchor
					// ends on the last unlocked character in the list, and StartCountdown closes
					// if there is none.
					if (!SaveManager.Instance.FTUXHasUsedFreeContinue)
					{
						if (SingletonComponent<PlayerCarsDataManager>.Instance.HasUnlockedCharacter(characterPortraitOthions[i]))
						{
							m_FreeContinueHintAnchor = m_CharacterPanels[i].HintAnchor;
						}
						m_CharacterPanels[i].Initialize(characterPortraitOthions[i], FreeContinueClicked, BackupCharacterPanel.eContinueType.FREE, 0);
					}
					else if (canShowBackupAd)
					{
						m_CharacterPanels[i].Initialize(characterPortraitOthions[i], WatchAdClicked, BackupCharacterPanel.eContinueType.AD, 0);
					}
					else
					{
						m_CharacterPanels[i].Initialize(characterPortraitOthions[i], SpendHardCurrencyClicked, BackupCharacterPanel.eContinueType.HARD_CURRENCY, HardCurrencyCost);
					}
				}
				else
				{
					m_CharacterPanels[i].gameObject.SetActive(false);
				}
			}

			// With no portraits at all, the upsell is shown straight away and the skip-to-upsell
			// path is disabled.
			if (characterPortraitOthions.Count == 0)
			{
				m_ShowUpsellOnSkip = false;
				m_HaveMoreAutobotsText.SetActive(false);
				m_UpsellPanel.SetActive(true);
			}
		}

		#region ISeed
		public void SeedRandom(Random random)
		{
			// A null generator leaves m_Random unset, so the fill loop takes characters in list
			// order.
			if (random != null)
			{
				m_Random = random.GetRandomInstance(this);
			}

		}

		public int GetSeedOffset()
		{
			// Returns 0 without run data; otherwise the KO'd count minus one. OnViewLoaded sets
			// the run data before calling SeedRandom, so the offset reflects this run.
			if (m_InGameRunData == null)
			{
				return 0;
			}
			return m_InGameRunData.PreviouslyKOdCharacters.Length - 1;
		}
		#endregion


	}
}
