/*
 * Drives the boss leaderboard's scripted scrolling. Initialize builds one panel per boss and
 * positions the list, then the owning view starts either the defeated sequence or the intro
 * scroll. Each scroll ends in ITEM_SNAPPED from the scroll controller, and OnItemSnapped picks the
 * next step from the two flags m_ShowDefeatedSequence and m_ShowNextActive. A pending defeat runs
 * as a defeat animation, then a scroll to the next active boss and its activation animation, then
 * an optional taunt. Touch input is switched off globally while a sequence runs.
 */
using UnityEngine;
using UnityEngine.Playables;
using TelraTia.BBDrift.BossProgression;
using TelraTia.BBDrift.Common;
using TelraTia.BBDrift.FTUX;
using TelraTia.BBDrift.GameModes.Bosses;

namespace TelraTia.BBDrift.BossLeaderboard
{
    public class BossLeaderboardSequencer : SubjectObserver
    {
        /// <summary>
        /// Public so the view can wait the same pause before resuming the next-active sequence.
        /// </summary>
        public const float SEQUENCE_DELAY = 0.5f;

        private const float INTRO_SCROLL_SPEED = 1500f;
        private const float NEXT_BOSS_SCROLL_SPEED = 500f;
        /// <summary>
        /// How many items above the active boss the list first snaps to; for example, active index
        /// 6 starts at item 2.
        /// </summary>
        private const int START_SCROLL_OFFSET = 4;
        /// <summary>
        /// Zero, so FillScrollData creates no buffer items; END_BUFFER_ID would name them
        /// ScrollBuffer1, ScrollBuffer2 and so on.
        /// </summary>
        private const int NUM_END_BUFFER_ITEMS = 0;
        private const string END_BUFFER_ID = "ScrollBuffer{0}";
        private const string COMING_SOON_ID = "ComingSoon";
        private const string FTUX_MEGATRON_DIALOGUE_KEY = "FTUX_MEGATRON_PHRASE_DEAL_WITH";
        private const float FTUX_PANEL_INTRO_DELAY = 1.2f;

        [Header("Scroller")]
        [SerializeField]
        private ScrollData m_ScrollData = null;
        [SerializeField]
        private ScrollItemController m_ScrollItemController = null;
        [SerializeField]
        private ScrollTouchController m_ScrollTouchController = null;

        [Space]
        [SerializeField]
        private BossLeaderboardScrollDataItem m_BossPanelPrefab = null;
        [SerializeField]
        private BossLeaderboardScrollDataItem m_FinalBossPanelPrefa = null;
        [SerializeField]
        private ScrollDataItem m_EmptyBufferItem = null;

        [Space]
        [SerializeField]
        private PlayableDirector m_ScrollerDirector = null;
        [SerializeField]
        private PlayableAsset m_ScrollerIntro = null;
        [SerializeField]
        private PlayableAsset m_ScrollerOutro = null;

        [Header("Top Panel")]
        [SerializeField]
        private PlayableDirector m_TopPanelDirector = null;
        [SerializeField]
        private PlayableAsset m_TopPanelIntro = null;
        [SerializeField]
        private PlayableAsset m_TopPanelOutro = null;

        [Header("FTUX")]
        [SerializeField]
        private UIButton[] m_FTUXButtonBlockers = null;

        /// <summary>
        /// Loaded from the saved BossSequenceToShow flag in Initialize, and cleared once the defeat
        /// animation ends.
        /// </summary>
        private bool m_ShowDefeatedSequence = false;
        /// <summary>
        /// Set when the defeat animation ends and read by the view on focus gain; cleared when the
        /// next-active step is queued.
        /// </summary>
        private bool m_ShowNextActive = false;
        /// <summary>
        /// Panel that the current scroll and animation target, or null when no boss qualifies.
        /// </summary>
        private BossLeaderboardScrollDataItem m_SequenceBoss = null;
        private MegatronDialoguePanel m_MegatronDialogue = null;
        /// <summary>
        /// Kept from the defeated sequence so the taunt that follows can use its taunt key.
        /// </summary>
        private BossData m_DefeatedBoss = null;
        /// <summary>
        /// Ticked in Update; only used to delay the FTUX dialogue when the leaderboard is shown at
        /// FTUX phase three.
        /// </summary>
        private BBDriftTimer m_DelayTimer = new BBDriftTimer(FTUX_PANEL_INTRO_DELAY);

        public bool ShowDefeated { get { return m_ShowDefeatedSequence; } }
        public bool ShowNextActive { get { return m_ShowNextActive; } }

        #region Init Methods

        /// <summary>
        /// Unregisters from the scroll controller and drops the timer callback so it cannot fire
        /// after destruction. It also turns touches back on, so a half-finished sequence does not
        /// leave the global TouchManager disabled.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            m_ScrollItemController.UnregisterObserver(this);

            m_DelayTimer.m_OnDone = null;

            EnableTouches(true);
        }

        private void Update()
        {
            m_DelayTimer.Update();
        }

        /// <summary>
        /// Must run before ShowDefeatedSequence or ShowIntroScroll, because it loads the flag and
        /// builds the panels they look up.
        /// </summary>
        public void Initialize()
        {
            if (m_TopPanelDirector != null && m_TopPanelIntro != null)
            {
                m_TopPanelDirector.Play(m_TopPanelIntro);
            }

            // Hold keeps the scroller timeline on its final frame after the intro ends.
            m_ScrollerDirector.Play(m_ScrollerIntro, DirectorWrapMode.Hold);

            m_ShowDefeatedSequence = SaveManager.Instance.Load<bool>("BossSequenceToShow", false);

            // disable touches until sequence is complete
            EnableTouches(!m_ShowDefeatedSequence);

            InitializeScroller();
        }

        /// <summary>
        /// In the phase-three FTUX the scroll waits for the timer and the Megatron dialogue, which
        /// then call ScrollIntro; otherwise it scrolls straight away.
        /// </summary>
        public void ShowIntroScroll()
        {
            if (SingletonComponent<FTUXManager>.Instance.HasSeenLeaderboardAtPhaseThree)
            {
                // Removing first keeps a single subscription even when this method runs more than
                // once.
                m_DelayTimer.m_OnDone -= ShowFTUXMegatron;    // just in case
                m_DelayTimer.m_OnDone += ShowFTUXMegatron;
                m_DelayTimer.Start(FTUX_PANEL_INTRO_DELAY);
            }
            else
            {
                ScrollIntro();
            }
        }

        public void ShowDefeatedSequence()
        {
            SetSequenceBoss();
            if (m_SequenceBoss != null)
            {
                EnableTouches(false);

                int sequenceBossIndex = m_ScrollData.GetIndex(m_SequenceBoss.ItemId);
                // Index 0 needs no scroll, so the sequence continues at once as if the snap had
                // happened.
                if (sequenceBossIndex != 0)
                {
                    ScrollTo(m_SequenceBoss, INTRO_SCROLL_SPEED);
                }
                else
                {
                    OnItemSnapped();
                }
            }
        }

        /// <summary>
        /// Runs after the defeat animation and, via the view, on focus gain; every branch waits
        /// SEQUENCE_DELAY first.
        /// </summary>
        public void ShowNextActiveSequence()
        {
            SetSequenceBoss();
            if (m_SequenceBoss != null)
            {
                EnableTouches(false);

                int sequenceBossIndex = m_ScrollData.GetIndex(m_SequenceBoss.ItemId);
                if (sequenceBossIndex != 0)
                {
                    DelayCall.BySeconds(SEQUENCE_DELAY, () =>
                    {
                        ScrollTo(m_SequenceBoss, NEXT_BOSS_SCROLL_SPEED);
                    });
                }
                else
                {
                    DelayCall.BySeconds(SEQUENCE_DELAY, () =>
                    {
                        OnItemSnapped();
                    });
                }
            }
            else
            {
                // No boss to activate, so the list just scrolls back to item 0.
                DelayCall.BySeconds(SEQUENCE_DELAY, () =>
                {
                    m_ScrollItemController.ScrollTo(NEXT_BOSS_SCROLL_SPEED, 0, false, true);
                });
            }
        }

        #endregion Init Methods

        #region SubjectObserver Methods

        public override void OnNotify(ISubject aSubject, object aArgs)
        {
            base.OnNotify(aSubject, aArgs);

            // Only the scroll controller's ITEM_SNAPPED state advances the sequence; other
            // subjects and states only reach the base handler.
            if (aSubject is ScrollItemController && aArgs is BaseItemController.eNotifyState && (BaseItemController.eNotifyState)aArgs == BaseItemController.eNotifyState.ITEM_SNAPPED)
            {
                OnItemSnapped();
            }
        }

        #endregion SubjectObserver Methods

        #region Initial Scrolling

        private void InitializeScroller()
        {
            // Order matters: panels must exist before the scroller is initialized and positioned,
            // and before their display states are set.
            FillScrollData();
            SetupScroller();
            SetPreviousBossStates();
        }

        private void FillScrollData()
        {
            for (int i = 0; i < NUM_END_BUFFER_ITEMS; ++i)
            {
                ScrollDataItem item = Instantiate(m_EmptyBufferItem);
                item.transform.parent = m_ScrollData.transform;
                item.ItemId = string.Format(END_BUFFER_ID, i + 1);
            }

            BossData[] allBossData = BossDataManager.Instance.GetAllBossDatas();
            int lastBossIndex = allBossData.Length - 1;

            // create top panel
            BossLeaderboardScrollDataItem scrollItem = Instantiate(m_FinalBossPanelPrefa);
            // The last boss is added as the first child, then the rest in descending order, so the
            // first boss ends up as the last child.
            scrollItem.transform.parent = m_ScrollData.transform;
            scrollItem.BossPanel.Initialize(allBossData[lastBossIndex], m_ShowDefeatedSequence);
            // Boss names serve as item ids; with duplicate names, GetItemForBossData returns the
            // last matching panel.
            scrollItem.ItemId = allBossData[lastBossIndex].BossName;

            // create panels for the remaining bosses
            for (int i = lastBossIndex - 1; i >= 0; i--)
            {
                BossData data = allBossData[i];
                BossLeaderboardScrollDataItem item = Instantiate(m_BossPanelPrefab);
                item.transform.parent = m_ScrollData.transform;
                item.BossPanel.Initialize(data, m_ShowDefeatedSequence);
                item.ItemId = data.BossName;
            }
        }

        private void SetupScroller()
        {
            m_ScrollData.Initialization(true);
            m_ScrollItemController.ScrollData = m_ScrollData;
            // From here on, every snap of the scroll controller reaches OnNotify.
            m_ScrollItemController.RegisterObserver(this);

            BossData active = BossDataManager.Instance.GetActiveBoss(false);
            // if there is no active boss, use the undefeated boss with the lowest points
            if (active == null)
            {
                active = BossDataManager.Instance.GetUndefeatedBossWithLowestPoints();
            }

            // setup initial position
            if (active != null)
            {
                BossLeaderboardScrollDataItem item = GetItemForBossData(active);
                int activeIndex = m_ScrollData.GetIndex(item.ItemId);
                // Clamped at zero, so for example active index 3 also starts at item 0.
                int scrollTo = Mathf.Max(0, activeIndex - START_SCROLL_OFFSET);
                if (SingletonComponent<FTUXManager>.Instance.HasSeenLeaderboardAtPhaseThree)
                {
                    // During the phase-three FTUX the list starts at item 0 whatever the active
                    // index.
                    scrollTo = Mathf.Max(0, 0);
                }

                m_ScrollItemController.SnapToItem(scrollTo);
            }
            else
            {
                // With no active or undefeated boss, the list snaps four items down and, unless a
                // defeat is pending, scrolls back up to item 0 at intro speed.
                m_ScrollItemController.SnapToItem(START_SCROLL_OFFSET);

                // scroll up to the top if not showing defeated sequence
                if (!m_ShowDefeatedSequence)
                {
                    m_ScrollItemController.ScrollTo(INTRO_SCROLL_SPEED, 0, false, true);
                }
            }
        }

        private void ScrollTo(BossLeaderboardScrollDataItem target, float speed)
        {
            if (target != null)
            {
                int targetIndex = m_ScrollData.GetIndex(target.ItemId);
                // Index 0 or below skips the animation: it snaps and runs OnItemSnapped directly,
                // so the chain advances without waiting for a notification.
                if(targetIndex > 0)
                {
                    m_ScrollItemController.ScrollTo(speed, targetIndex, false, true);
                }
                else
                {
                    m_ScrollItemController.SnapToItem(targetIndex);
                    OnItemSnapped();
                }
            }
        }

        /// <summary>
        /// Chooses the boss the sequence is about: the last defeated boss when a defeat is pending,
        /// else the active boss, else the undefeated boss with the lowest points.
        /// </summary>
        private void SetSequenceBoss()
        {
            // show defeated sequence
            BossData data;
            if (m_ShowDefeatedSequence)
            {
                data = BossDataManager.Instance.GetLastDefeatedBoss();
                m_DefeatedBoss = data;
            }
            else
            {
                data = BossDataManager.Instance.GetActiveBoss(false);
                // if there is no active boss, use the undefeated boss with the lowest points
                if (data == null)
                {
                    data = BossDataManager.Instance.GetUndefeatedBossWithLowestPoints();
                }
            }

            if (data != null)
            {
                m_SequenceBoss = GetItemForBossData(data);
                UpdateSequenceBossDisplayState();
            }
            else
            {
                m_SequenceBoss = null;
            }
        }

        /// <summary>
        /// Shows the panel as it looked before the change, so the following animation plays from
        /// that state; with neither flag set, it shows the boss's current state.
        /// </summary>
        private void UpdateSequenceBossDisplayState()
        {
            if (m_SequenceBoss != null)
            {
                // set boss panel in its previously defeated state
                if (m_ShowDefeatedSequence)
                {
                    m_SequenceBoss.BossPanel.SetPreDefeatedState();
                }
                // set boss panel in its previously inactive state
                else if (m_ShowNextActive)
                {
                    m_SequenceBoss.BossPanel.UpdateDisplayState(BossData.eBossState.INACTIVE);
                }
                else
                {
                    m_SequenceBoss.BossPanel.UpdateDisplayState(m_SequenceBoss.BossPanel.Data.State);
                }
            }
        }

        /// <summary>
        /// Linear search by boss name; returns null if no panel matches.
        /// </summary>
        private BossLeaderboardScrollDataItem GetItemForBossData(BossData data)
        {
            BossLeaderboardScrollDataItem item = null;
            for (int i = 0; i < m_ScrollData.ComponentList.Count; i++)
            {
                if (m_ScrollData.ComponentList[i] is BossLeaderboardScrollDataItem)
                {
                    BossLeaderboardScrollDataItem panel = m_ScrollData.ComponentList[i] as BossLeaderboardScrollDataItem;
                    if (string.Compare(panel.BossPanel.Data.BossName, data.BossName) == 0)
                    {
                        item = panel;
                    }
                }
            }
            return item;
        }

        #endregion Initial Scrolling

        #region Sequencing

        /// <summary>
        /// Central step after any snap. In the FTUX it also unlocks touches, marks the leaderboard
        /// as seen and highlights the scroll area and mission button.
        /// </summary>
        private void OnItemSnapped()
        {
            // trigger FTUX interactable leaderboard
            if (SingletonComponent<FTUXManager>.Instance.HasSeenLeaderboardAtPhaseThree)
            {
                EnableTouches(true);

                SaveManager.Instance.FTUXHasSeenBossLeaderboard = true;

                NavBarUI tempNav = SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI;

                // highlight objects
                ServiceLocator.Highlighter.ClearHighlights();
                ServiceLocator.Highlighter.Highlight(m_ScrollTouchController.transform, true, 0f);
                ServiceLocator.Highlighter.Highlight(tempNav.MissionButton.transform, true, 0f);

                // update nav bar state
                ServiceLocator.Highlighter.OverrideTouchBlocker(m_FTUXButtonBlockers);
                tempNav.UpdateButtonStates();
                // Removed again in OnFTUXCompleted when the mission button fires.
                tempNav.MissionButton.ButtonFiredResponse += OnFTUXCompleted;
            }

            if (m_ShowDefeatedSequence)
            {
                // Clearing the saved keys before the animation means a later Initialize will not
                // replay the same defeat.
                SaveManager.Instance.Save("BossSequenceToShow", false);
                SaveManager.Instance.Save("LastDefeatedBoss", string.Empty);

                DelayCall.BySeconds(SEQUENCE_DELAY, PlayDefeatedSequence);
            }
            else if (m_ShowNextActive)
            {
                // Cleared before the delay, so a focus gain in the meantime does not start the
                // next-active sequence again.
                m_ShowNextActive = false;

                DelayCall.BySeconds(SEQUENCE_DELAY, PlayNextActiveSequence);
            }
            else
            {
                // No sequence is pending, so the player regains control once the snap ends.
                EnableTouches(true);
            }
        }

        private void PlayDefeatedSequence()
        {
            if (m_SequenceBoss != null)
            {
                m_SequenceBoss.BossPanel.PlayDefeatedSequence(OnDefeatedSequenceComplete);
            }
        }

        /// <summary>
        /// Switches the flags from defeated to next-active and clears the panel so SetSequenceBoss
        /// picks the active boss. If a boss is found, ShowNextActiveSequence turns touches off
        /// again.
        /// </summary>
        private void OnDefeatedSequenceComplete()
        {
            EnableTouches(true);

            m_ShowDefeatedSequence = false;
            m_ShowNextActive = true;

            // update defeated bosses
            m_SequenceBoss = null;
            UpdateBossStates();
            ShowNextActiveSequence();
        }

        /// <summary>
        /// A taunt only follows a defeat whose boss has one; otherwise the chain ends straight
        /// away.
        /// </summary>
        private void PlayDialogueSequence()
        {
            if (m_DefeatedBoss != null && m_DefeatedBoss.HasTaunt)
            {
                EnableTouches(true);

                // MENU TAUNT
                m_MegatronDialogue = SingletonComponent<PersistentObjectManager>.Instance.MegatronDialoguePanel;
                m_MegatronDialogue.OnSequenceCompleted += OnDialogueSequenceDone;
                m_MegatronDialogue.PlayMenuTaunt(m_DefeatedBoss.TauntKey);
            }
            else
            {
                OnDialogueSequenceDone();
            }
        }

        private void PlayFTUXDialogueSequence()
        {
            // MENU TAUNT
            m_MegatronDialogue = SingletonComponent<PersistentObjectManager>.Instance.MegatronDialoguePanel;
            m_MegatronDialogue.OnSequenceCompleted -= OnFTUXMegatronDone;   // make sure this isn't added twice
            m_MegatronDialogue.OnSequenceCompleted += OnFTUXMegatronDone;
            m_MegatronDialogue.PlayMenuTaunt(FTUX_MEGATRON_DIALOGUE_KEY);
        }

        /// <summary>
        /// End of every sequence chain: touches come back on and menu music resumes.
        /// </summary>
        private void OnDialogueSequenceDone()
        {
            EnableTouches(true);

            PersistentObjectManager.Instance.PersistentNavBarUI.UIAudioController.PlayMenuMusic();
        }

        /// <summary>
        /// With no panel, the completion runs at once, so the chain still reaches the dialogue
        /// step.
        /// </summary>
        private void PlayNextActiveSequence()
        {
            if (m_SequenceBoss != null)
            {
                m_SequenceBoss.BossPanel.PlayNextActiveSequence(OnNextActiveSequenceComplete);
            }
            else
            {
                OnNextActiveSequenceComplete();
            }
        }

        private void OnNextActiveSequenceComplete()
        {
            m_ShowNextActive = false;
            UpdateBossStates();
            PlayDialogueSequence();
        }

        /// <summary>
        /// Runs UpdatePreviousState on every boss once an animation step has shown the change.
        /// </summary>
        private void UpdateBossStates()
        {
            BossData[] allBossData = BossDataManager.Instance.GetAllBossDatas();
            for (int i = 0; i < allBossData.Length; i++)
            {
                allBossData[i].UpdatePreviousState();
            }
        }

        /// <summary>
        /// Sets a global flag on TouchManager, so it affects all touch input, not just this view.
        /// </summary>
        private void EnableTouches(bool enable)
        {
            SingletonComponent<TouchManager>.Instance.IsHandlingTouches = enable;
        }

        #endregion

        #region PlayableDirector SceneAudio Signals

        private void GoToCrate()
        {
            FlowManager.Instance.TriggerAction("FREE_CRATE");
        }

        /// <summary>
        /// Touches stay off from here until OnItemSnapped or the end of the sequence chain turns
        /// them back on; the scroll itself starts one frame later.
        /// </summary>
        private void ScrollIntro()
        {
            SetSequenceBoss();
            EnableTouches(false);

            DelayCall.ByOneFrame(DelayedScroll);
        }

        private void DelayedScroll()
        {
            ScrollTo(m_SequenceBoss, INTRO_SCROLL_SPEED);
        }

        #endregion PlayableDirector SceneAudio Signals

        #region Debugging

        /// <summary>
        /// Context-menu test: marks the current sequence boss defeated and writes the save keys
        /// that Initialize and the defeated sequence read. It then moves to the next active boss
        /// and reopens the leaderboard.
        /// </summary>
        [ContextMenu("Defeat Next Boss")]
        public void Testing_DefeatNextBoss()
        {
            if (m_SequenceBoss != null)
            {
                // Zero-based index from the difficulty level, clamped at 0: level 3 gives 2, and
                // level 0 gives 0.
                int index = Mathf.Max(0, m_SequenceBoss.BossPanel.Data.DifficultyLevel - 1);
                m_SequenceBoss.BossPanel.Data.UpdateState(BossData.eBossState.DEFEATED);
                SaveManager.Instance.Save("BossSequenceToShow", true);
                SaveManager.Instance.Save("LastDefeatedBoss", m_SequenceBoss.BossPanel.Data.BossName);
                SaveManager.Instance.Save("LastDefeatedBossIndex", index);

                SetNextActiveBoss();

                FlowManager.Instance.TriggerAction("GO_TO_BOSS_LEADERBOARD");
            }
        }

        private void SetNextActiveBoss()
        {
            // refresh all boss data
            BossData next = BossDataManager.Instance.GetActiveBoss(forceSkipActiveCheck: true);
            for (int i = 0; i < m_ScrollData.ComponentList.Count; i++)
            {
                if (m_ScrollData.ComponentList[i] is BossLeaderboardScrollDataItem)
                {
                    BossLeaderboardScrollDataItem panel = m_ScrollData.ComponentList[i] as BossLeaderboardScrollDataItem;
                    // Matches by reference rather than by name; if no panel matches,
                    // m_SequenceBoss keeps its previous value.
                    if (panel.BossPanel.Data == next)
                    {
                        m_SequenceBoss = panel;
                        break;
                    }
                }
            }
        }

        #endregion Debugging

        #region FTUX

        /// <summary>
        /// Clears the FTUX highlights and detaches itself, so it runs once per subscription.
        /// </summary>
        private void OnFTUXCompleted()
        {
            ServiceLocator.Highlighter.ClearHighlights();
            SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI.MissionButton.ButtonFiredResponse -= OnFTUXCompleted;
        }

        private void ShowFTUXMegatron()
        {
            PlayFTUXDialogueSequence();
        }

        /// <summary>
        /// Shows the nav bar and currency counters, then begins the intro scroll.
        /// </summary>
        private void OnFTUXMegatronDone()
        {
            SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI.Show(null);
            SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI.ShowCurrencyCounters(null, false);

            ScrollIntro();
        }

        #endregion FTUX

        #region Previous View Helpers

        private void SetPreviousBossStates()
        {
            BossData active = BossDataManager.Instance.GetActiveBoss(forceSkipActiveCheck: true);

            if (active != null)
            {
                BossLeaderboardScrollDataItem item = GetItemForBossData(active);
                int activeIndex = m_ScrollData.GetIndex(item.ItemId);

                // Given FillScrollData's descending order, panels after the active boss hold
                // lower-index bosses, and these are shown as defeated.
                for (int i = activeIndex + 1; i < m_ScrollData.ComponentList.Count; i++)
                {
                    if (m_ScrollData.ComponentList[i] is BossLeaderboardScrollDataItem)
                    {
                        BossLeaderboardScrollDataItem panel = m_ScrollData.ComponentList[i] as BossLeaderboardScrollDataItem;
                        panel.BossPanel.UpdateDisplayState(BossData.eBossState.DEFEATED);
                    }
                }
            }
        }

        #endregion Previous View Helpers
    }
}
