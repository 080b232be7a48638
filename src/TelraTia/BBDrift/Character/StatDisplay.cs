/*
 * Drives the stat panel of a character-select carousel: it watches a scroll controller, tracks
 * which character panel sits at the centre, and rebuilds the stat bars, evolve popup, buttons and
 * colour ramps for that character. While the carousel moves, buttons and upgrades are cancelled
 * and disabled; OnItemSnapped turns them back on and records the new focus. A shared render anchor
 * is moved under the focused panel one frame after the focus changes. It is hidden and reset once
 * that panel drifts more than half the scroller padding from the centre. Evolving or buying a
 * character plays a timeline whose events are registered for each run, with a delayed timeout that
 * ends the sequence if the end event never fires.
 */
using System;
using System.Collections.Generic;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.FTUX;
using TelraTia.BBDrift.Timeline;
using TelraTia.BBDrift.Utilities.Animations;
using TelraTia.Extensions;
using TelraTia.VirtualCurrencies;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;

namespace TelraTia.BBDrift.Character
{
    public class StatDisplay : Observer
    {
        /// <summary>
        /// Save key under which OnItemSnapped stores the focused character's enum name each time
        /// the focus changes or a hidden panel comes back.
        /// </summary>
        public const string PREVIOUS_SELECTED_CHARACTER_KEY = "PREVIOUS_SELECTED_CHARACTER";
        private const string CAN_AFFORD_SEQUENCE_SEEN_KEY = "{0}_AffordSequenceSeen";
        /// <summary>
        /// Distance from x = 0, in world units, beyond which the item held at touch start makes a
        /// touch release scroll one item onward instead of snapping back.
        /// </summary>
        private const float SCROLL_NEXT_DELTA_THRESHOLD = 75f;
        /// <summary>
        /// Scroll velocity at or above which a release during an active scroll is left alone, so a
        /// fling keeps its momentum.
        /// </summary>
        private const float SCROLL_MOMMENTUM_THRESHOLD = 1000f;
        /// <summary>
        /// Smaller offset from centre that is still enough to request ScrollToNearest on release,
        /// even when nothing is scrolling and the panel is not hidden.
        /// </summary>
        private const float DELTA_THRESHOLD_SCROLLER_OUTOF_FOCUS = 10f;
        /// <summary>
        /// Device paddings applied to the scroller in InitializeScroller; half of the chosen value
        /// becomes m_ScrollDistanceToHide.
        /// </summary>
        private const float IPAD_SCROLLER_PADDING = 500;
        private const float IPHONE_SCROLLER_PADDING = 450;
        private const float IPHONEX_SCROLLER_PADDING = 500;
        private const float SCROLL_SPEED = 3000;
        public const string EVOLVE_BUTTON_OFF_SPRITE_NAME = "ButtonEvolve_Off";

        /// <summary>
        /// Raised each time either stat bar reports a purchased upgrade, before the visuals are
        /// refreshed.
        /// </summary>
        public Action m_OnUpgradePurchased;
        /// <summary>
        /// One-shot callback: OnUnlockSequenceEnded clears it before invoking it.
        /// </summary>
        public Action m_OnUnlockSequenceDone;

        [SerializeField]
        private CharacterSelectView m_CharacterSelectView;

        [Header("Scroller")]
        [SerializeField]
        private ScrollItemController m_ScrollItemController;

        [Header("Stats")]

        [SerializeField]
        private StatBarHandler m_BlasterStatBar;

        [SerializeField]
        private StatBarHandler m_ArmourStatBar;

        [SerializeField]
        private StatCarSelector m_StatCarSelector;

        [SerializeField]
        private Transform m_EvolveButtonVFXAnchor;

        [SerializeField]
        private Transform m_EvolveActivateVFXAnchor;

        /// <summary>
        /// Ramps given the focused panel's RampName profile on every UpdateVisuals call.
        /// </summary>
        [SerializeField]
        private MultiColorRampInitilizer[] m_LevelInfoColorRamps;

        /// <summary>
        /// Built in Start from the blaster and armour bars in that order; null until Start runs.
        /// </summary>
        private StatBarHandler[] m_StatHandlers;

        [Header("Stat renderer")]
        [SerializeField]
        private Transform m_StatDisplayRenderAnchor;

        /// <summary>
        /// Filled once in InitializeScroller from the scroller's item containers; OnItemSnapped
        /// searches it by character.
        /// </summary>
        private List<CharacterPanel> m_CharacterPanels = new List<CharacterPanel>();
        
        [SerializeField]
        private Transform m_StatBarsAnchor;

        [Header("Buttons")]
        [SerializeField]
        private TextMeshPro m_EvolveButtonText;

        [SerializeField]
        private UIButton m_EvolveButton;

        [SerializeField]
        private UIButton m_OpenEvolveButton;

        [SerializeField]
        private EvolvePopup m_EvolvePopup;

        [Space]
        [SerializeField]
        private UIButton m_ActionButton;
        
        [SerializeField]
        private Transform m_ActionButtonVFXAnchor;

        [SerializeField]
        private Transform m_ActionButtonPulseAnchor;
        
        [Space]
        [SerializeField]
        private LockedPopup m_LockedPopup;

        [SerializeField]
        private UIButton m_BuyButton;

        /// <summary>
        /// Half the scroller padding; for example 450 gives 225. Update hides the focused panel's
        /// extras once its |x| exceeds this.
        /// </summary>
        private float m_ScrollDistanceToHide;

        [SerializeField]
        private HintGuide m_HintGuide;

        [Header("VFX")]
        [SerializeField]
        private PlayableDirector m_TimelineDirector;

        [SerializeField]
        private PlayableAsset m_StatRevealSequence;

        [SerializeField]
        private PlayableAsset m_UnlockSequence;

        [SerializeField]
        private StatDisplayUpgradeTimelineEvents m_UpgradeTimelineEvents;

        [SerializeField]
        private PulseAlpha m_EvolveButtonGlowLayer;

        [SerializeField]
        private TimelineAudio m_LevelUpSound;

        /// <summary>
        /// Panel whose character is currently shown; it is replaced only in OnItemSnapped.
        /// </summary>
        private CharacterPanel m_CharacterPanelInFocus;

        private CarUtilities.eCars m_CurrentCharacter;

        private PlayerCarsDataManager m_PlayerCarsDataManager;

        /// <summary>
        /// World position of the render anchor cached in Start; RepositionAnchor and
        /// DeactivateRenderTextureAnchor both restore it.
        /// </summary>
        private Vector3 m_InitialPosition;

        private Transform m_RenderTextureInitialParent;

        /// <summary>
        /// Set by PurchasedCharacterWithMoney. While set, OnBuyButtonFired skips the locked-popup
        /// animation and ViewFocusGained plays the unlock instead, then clears it.
        /// </summary>
        private bool m_WaitForFocusToUpdateVisuals;

        /// <summary>
        /// True once the focused panel has scrolled past the hide distance; OnItemSnapped clears it
        /// and redoes the setup even if the focus did not change.
        /// </summary>
        private bool m_IsPanelHidden;

        /// <summary>
        /// Item that was selected when the current touch began; the touch-end logic measures its
        /// offset from the centre.
        /// </summary>
        private ScrollDataItem m_StartScrollingItemDataItem;

        /// <summary>
        /// Handle of the pending evolve timeout; -1 when none is pending, and SafeCancel takes it
        /// by ref.
        /// </summary>
        private int m_DelayCallID = -1;

        /// <summary>
        /// Array built in Start; callers reading it earlier get null.
        /// </summary>
        public StatBarHandler[] StatBars
        {
            get { return m_StatHandlers; }
        }

        public EvolvePopup EvolvePopup
        {
            get
            {
                return m_EvolvePopup;
            }
        }

        #region MonoBehvaiour methods
        
        /// <summary>
        /// Fields and subscriptions are set up before InitializeScroller runs last. Its initial
        /// OnItemSnapped call needs m_PlayerCarsDataManager and m_StatHandlers already assigned.
        /// </summary>
        protected override void Start()
        {
            base.Start();

            // Glow starts off; only UpdateVisualGlow turns it on.
            m_EvolveButtonGlowLayer.gameObject.SetActive(false);

            PlayerFunds.AddValueChanged<HardCurrency>(UpdateVisualGlow);

            m_PlayerCarsDataManager = SingletonComponent<PlayerCarsDataManager>.Instance;

            // Cache info to reset stat display
            m_InitialPosition = m_StatDisplayRenderAnchor.position;
            // Parent and position are cached so the anchor can be returned here after being moved
            // under a panel or a timeline.
            m_RenderTextureInitialParent = m_StatDisplayRenderAnchor.parent;

            m_StatHandlers = new[] { m_BlasterStatBar, m_ArmourStatBar };

            for (int i = 0; i < m_StatHandlers.Length; i++)
            {
                StatBarHandler statBar = m_StatHandlers[i];
                statBar.OnUpgradePurchased += OnUpgradePurchased;
            }

            if (m_EvolveButton != null)
            {
                m_EvolveButton.ButtonFiredResponse += OnEvolveButtonFired;
            }

            if (m_BuyButton != null)
            {
                m_BuyButton.ButtonFiredResponse += OnBuyButtonFired;
            }

            PlayerFunds.AddValueChanged<Fuel>(OnFuelCountChanged);

            m_ActionButton.ButtonFiredResponse += OnActionButtonPressed;
            
            InitializeScroller();
        }

        /// <summary>
        /// Hides the focused panel's render anchor and charged effect once it moves past the hide
        /// distance. m_IsPanelHidden stops this from repeating each frame until OnItemSnapped
        /// resets it.
        /// </summary>
        protected void Update()
        {
            if (m_CharacterPanelInFocus != null)
            {
                // Only the x offset matters: the focused panel is centred at x = 0 when snapped.
                float distance = Mathf.Abs(m_CharacterPanelInFocus.transform.position.x);
                bool hide = distance > m_ScrollDistanceToHide;

                if (!m_IsPanelHidden && hide)
                {
                    m_IsPanelHidden = hide;

                    // Visuals are refreshed for the same character before the anchor is moved
                    // away.
                    UpdateVisuals();
                    DeactivateRenderTextureAnchor();
                    m_CharacterPanelInFocus.EnabledChargedEffect(false);
                }
            }
        }


        /// <summary>
        /// Reverses the funds, button and stat bar subscriptions made in Start, detaches any
        /// timeline handlers still registered and cancels a pending evolve timeout.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();

            for (int i = 0; i < m_StatHandlers.Length; i++)
            {
                StatBarHandler statBar = m_StatHandlers[i];
                statBar.OnUpgradePurchased -= OnUpgradePurchased;
            }

            if (m_EvolveButton != null)
            {
                m_EvolveButton.ButtonFiredResponse -= OnEvolveButtonFired;
            }

            if (m_BuyButton != null)
            {
                m_BuyButton.ButtonFiredResponse -= OnBuyButtonFired;
            }

            PlayerFunds.RemoveValueChanged<Fuel>(OnFuelCountChanged);
            PlayerFunds.RemoveValueChanged<HardCurrency>(UpdateVisualGlow);

            m_ActionButton.ButtonFiredResponse -= OnActionButtonPressed;
            
            // Level up animation cleanup
            ClearUpgradeTimelineEvents();
            DelayCallUtilities.SafeCancel(ref m_DelayCallID);
        }

        /// <summary>
        /// Reacts only to the scroll controller. A snap notification runs the focus setup, a
        /// scroll-start notification disables input, and touch controller arguments drive the
        /// manual paging decision on release.
        /// </summary>
        public override void OnNotify(ISubject aSubject, object aArgs)
        {
            base.OnNotify(aSubject, aArgs);

            if (aSubject is ScrollItemController)
            {
                if (aArgs is BaseItemController.eNotifyState)
                {
                    if ((BaseItemController.eNotifyState)aArgs == BaseItemController.eNotifyState.ITEM_SNAPPED)
                    {
                        OnItemSnapped();
                    }
                    else if ((BaseItemController.eNotifyState)aArgs == BaseItemController.eNotifyState.SCROLL_STARTED)
                    {
                        OnScrollMove();
                    }
                }

                if (aArgs is ScrollTouchController)
                {
                    ScrollTouchController scrollTouchController = aArgs as ScrollTouchController;

                    switch (scrollTouchController.TouchState)
                    {
                        case ScrollTouchController.TouchStates.TouchStart:
                            // Remembers which item was under focus when the finger went down, so
                            // the release can measure how far that same item moved.
                            m_StartScrollingItemDataItem = m_ScrollItemController.GetSelectedComponent();
                            break;
                        case ScrollTouchController.TouchStates.TouchMove:
                            OnScrollMove();
                            break;
                        case ScrollTouchController.TouchStates.TouchEnd:
                            // Paging runs unless a fast fling is still scrolling. At 1200 velocity
                            // while scrolling nothing happens here; at 800, or when scrolling has
                            // stopped, the offset is checked.
                            if (!(Mathf.Abs(m_ScrollItemController.ScrollBehaviour.CurrentVelocity) >= SCROLL_MOMMENTUM_THRESHOLD && m_ScrollItemController.IsScrolling))
                            {
                                if (m_StartScrollingItemDataItem != null)
                                {
                                    // The held item's world x is its offset from the centre,
                                    // because snapped items sit at x = 0.
                                    float deltaToCenter = m_StartScrollingItemDataItem.m_ItemCollider.transform.position.x;
                                    int startScrollingDataItemIndex = m_ScrollItemController.GetItemIndexByItemId(m_StartScrollingItemDataItem.ItemId);

                                    // For example, x = -120 exceeds 75 and is negative, so the
                                    // scroller moves to the next index; x = 90 moves to the
                                    // previous index.
                                    if (Mathf.Abs(deltaToCenter) > SCROLL_NEXT_DELTA_THRESHOLD)
                                    {
                                        if (deltaToCenter < 0) m_ScrollItemController.ScrollTo(SCROLL_SPEED, startScrollingDataItemIndex + 1, true, false);
                                        else m_ScrollItemController.ScrollTo(SCROLL_SPEED, startScrollingDataItemIndex - 1, true, false);

                                    }
                                    else if (m_ScrollItemController.IsScrolling || m_IsPanelHidden || Mathf.Abs(deltaToCenter) > DELTA_THRESHOLD_SCROLLER_OUTOF_FOCUS)
                                    {
                                        m_ScrollItemController.ScrollToNearest();
                                    }
                                }
                            }
                            break;
                    }
                }
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Passes the current character to each stat bar; it does nothing before Start has built
        /// the array.
        /// </summary>
        public void UpdateStatsVisual()
        {
            if (m_StatHandlers != null)
            {
                for (int i = 0; i < m_StatHandlers.Length; i++)
                {
                    m_StatHandlers[i].SetCharacter(m_CurrentCharacter);
                }
            }
        }

        /// <summary>
        /// Refreshes every piece of UI tied to the focused character. The evolve popup is always
        /// turned off first and turned back on only for an unlocked character that can evolve. The
        /// animateVisual flag is passed only to the panel's level visual; the timeline's level
        /// update event sets it to true.
        /// </summary>
        public void UpdateVisuals(bool animateVisual = false)
        {
            m_StatCarSelector.UpdateVisual(m_CurrentCharacter);
            m_CharacterPanelInFocus.UpdateLevelVisual(animateVisual);

            // evolve button
            if (m_EvolveButtonText != null)
            {
                m_EvolvePopup.TurnOff();
                if (m_PlayerCarsDataManager.HasUnlockedCharacter(m_CurrentCharacter))
                {
                    if (m_PlayerCarsDataManager.CanEvolve(m_CurrentCharacter))
                    {
                        // Popup level is the current evolution level plus 2; for example, level 1
                        // shows 3.
                        int evoLev = SingletonComponent<PlayerCarsDataManager>.Instance.CurrentEvolutionLevel(m_CurrentCharacter) + 2;
                        m_EvolvePopup.TurnOn(evoLev, m_CharacterPanelInFocus.EvolveLevelAnchorPosition);
                        // The glow check needs no funds argument, so null is passed.
                        UpdateVisualGlow(null);

                        m_EvolveButtonText.text = m_PlayerCarsDataManager.NextEvolvePrice(m_CurrentCharacter).FormatAmount();
                        m_CharacterPanelInFocus.EnabledReadyToEvolveEffect(true);
                    }
                }
            }

            // UpdateColorRamp
            if (m_CharacterPanelInFocus != null && m_LevelInfoColorRamps != null)
            {
                for (int i = 0; i < m_LevelInfoColorRamps.Length; i++)
                {
                    m_LevelInfoColorRamps[i].SetProfile(m_CharacterPanelInFocus.RampName, false);
                }
            }

            // for the evolve window
            m_EvolvePopup.ColorRampProfile = m_CharacterPanelInFocus.RampName;
        }

        /// <summary>
        /// Completes a purchase made through PurchasedCharacterWithMoney: when the view regains
        /// focus, the unlock sound and animation play once and the flag is cleared.
        /// </summary>
        public void ViewFocusGained()
        {
            if (m_WaitForFocusToUpdateVisuals)
            {
                m_WaitForFocusToUpdateVisuals = false;
                SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI.UIAudioController.Play(UIAudioController.eAudioClipType.CHARACTER_UNLOCK);
                StartEvolveAnimation();
            }
        }

        /// <summary>
        /// Marks the unlock animation as deferred until ViewFocusGained, then tries the play
        /// action, which proceeds only if the character is already unlocked.
        /// </summary>
        public void PurchasedCharacterWithMoney()
        {
            m_WaitForFocusToUpdateVisuals = true;
            OnActionButtonPressed();
        }

        public void ReturnCharacterPreview()
        {
            m_LockedPopup.ReturnCharacterPreview();
        }

        #endregion

        #region Action buttons

        /// <summary>
        /// Starts play only for an owned character; presses on a locked one are ignored.
        /// </summary>
        private void OnActionButtonPressed()
        {
            if (m_PlayerCarsDataManager.HasUnlockedCharacter(m_CurrentCharacter))
            {
                m_CharacterSelectView.OnPlayButtonClicked();
            }
        }

        #endregion

        #region Scroller methods
        /// <summary>
        /// Picks the padding for the device, derives the hide distance and registers for scroll
        /// notifications. It collects the character panels and snaps to the starting character.
        /// That character is the previously selected one, or the starting character when the
        /// previous one is locked. OnItemSnapped is then called directly to set the initial focus.
        /// </summary>
        private void InitializeScroller()
        {
            if (m_ScrollItemController != null)
            {

                // Checks go in order, so an iPhone X uses 500 before the tablet check is reached;
                // any other phone falls back to 450.
                if (HardwareUtilities.IsIphoneX)
                {
                    m_ScrollItemController.FixedPadding = IPHONEX_SCROLLER_PADDING;
                }
                else if (HardwareManager.Instance.IsTablet())
                {
                    m_ScrollItemController.FixedPadding = IPAD_SCROLLER_PADDING;
                }
                else
                {
                    m_ScrollItemController.FixedPadding = IPHONE_SCROLLER_PADDING;
                }

                m_ScrollDistanceToHide = m_ScrollItemController.FixedPadding / 2;

                CarUtilities.eCars previouslySelected = m_PlayerCarsDataManager.PreviouslySelectedCharacter();

                int CharacterScrollerHintIndex = m_HintGuide.GetCharacterScrollerIndex(previouslySelected, 0);
                m_ScrollItemController.RegisterObserver(this);

                if (!IsCharacterUnlocked(previouslySelected))
                {
                    CharacterScrollerHintIndex = m_HintGuide.GetCharacterScrollerIndex(FTUXManager.Instance.StartingCharacter, 0);
                }

                // Collect all character panels in container items
                for (int i = 0; i < m_ScrollItemController.ItemContainers.Count; i++)
                {
                    CharacterPanel characterPanel = m_ScrollItemController.ItemContainers[i].GetComponentInChildren<CharacterPanel>();
                    if (characterPanel != null)
                    {
                        m_CharacterPanels.Add(characterPanel);
                    }
                }

                m_ScrollItemController.SnapToItem(CharacterScrollerHintIndex);
                OnItemSnapped();
            }
        }

        /// <summary>
        /// Cancels presses in progress on the action, evolve and open-evolve buttons and on the
        /// stat bars, so a drag cannot fire them. Upgrades, the action button and the buy button
        /// stay disabled until OnItemSnapped turns them back on.
        /// </summary>
        private void OnScrollMove()
        {
            m_ActionButton.CancelButton();
            m_ActionButton.SetActive(false);
            m_EvolveButton.CancelButton();
            m_OpenEvolveButton.CancelButton();

            m_StatHandlers.ForEach((bar) => {
                bar.CancelTouches();
            });

            m_ArmourStatBar.SetIsUpgradeEnabled(false);
            m_BlasterStatBar.SetIsUpgradeEnabled(false);
            m_BuyButton.SetActive(false);
        }

        /// <summary>
        /// Resolves the character from the centred data item's CharacterPanel. Plays a snap sound
        /// only when the character changes. The full setup reruns when the focused panel differs or
        /// was hidden, and purchase input is re-enabled on every snap.
        /// </summary>
        private void OnItemSnapped()
        {
            CarUtilities.eCars selectedCharacter = m_ScrollItemController.ScrollData.ComponentList[m_ScrollItemController.CurrentDataItemIndex].m_ToBeDisplayed.GetComponentInChildren<CharacterPanel>().Character;

            if (m_CurrentCharacter != selectedCharacter)
            {
                SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI.UIAudioController.Play(UIAudioController.eAudioClipType.CARROUSEL_SNAP);
            }

            m_CurrentCharacter = selectedCharacter;

            // Touch input is restored only when a FlowManager exists and is not busy.
            if (!FlowManager.IsInstanceNull && !FlowManager.Instance.IsBusy)
            {
                TouchManager.Instance.IsHandlingTouches = true;
            }

            // Locate corresponding character panel and setup visuals
            CharacterPanel selectedCharacterPanel = m_CharacterPanels.Find(x => x.Character == m_CurrentCharacter);
            // Re-snapping to the same visible panel skips the reanchor, the reveal timeline and
            // the save.
            if (m_CharacterPanelInFocus != selectedCharacterPanel || m_IsPanelHidden)
            {
                m_CharacterPanelInFocus = selectedCharacterPanel;

                ReanchorToPanelInFocus();
                UpdateStatsVisual();
                UpdateVisuals();
                m_HintGuide.SetHint(m_CurrentCharacter);

                // Save the current selected character
                SaveManager.Instance.Save(PREVIOUS_SELECTED_CHARACTER_KEY, m_CurrentCharacter.ToString());
            }
            m_IsPanelHidden = false;

            // purchasing buttons
            m_ActionButton.SetActive(true);
            m_ArmourStatBar.SetIsUpgradeEnabled(true);
            m_BlasterStatBar.SetIsUpgradeEnabled(true);
            m_BuyButton.SetActive(true);
        }
        #endregion

        #region evolve button event handling
        // LevelUpFunctionality
        private void OnUpgradePurchased()
        {
            if (m_OnUpgradePurchased != null)
            {
                m_OnUpgradePurchased();
            }

            UpdateVisuals();
        }

        /// <summary>
        /// Fuel changes can alter what the panel shows, so the visuals are rebuilt; the funds
        /// argument is not used.
        /// </summary>
        private void OnFuelCountChanged(IFunds funds)
        {
            UpdateVisuals();
        }

        // Button Functionality
        private void ShowButton(UIPanel panel, bool show)
        {
            if (panel != null)
            {
                if (show && panel.IsHidden)
                {
                    panel.Show(true, true, false);
                }
                else if (!show && !panel.IsHidden)
                {
                    panel.Hide(true, true, false);
                }
            }
        }

        /// <summary>
        /// With enough hard currency, the method records FTUX completion the first time a character
        /// evolves after the upgrade missions are done. It closes the popup with the evolve
        /// animation as its callback, evolves the character and hides the glow. Without enough
        /// currency it keeps the popup shown and opens the gem upsell for the next evolve price.
        /// </summary>
        private void OnEvolveButtonFired()
        {
            if (m_PlayerCarsDataManager.HasRequiredHardCurrency(m_CurrentCharacter, HardCurrency.eHardCurrencyPurchaseType.EVOLVE))
            {
                // Telemetry FTUX Completed
                if (!FTUXManager.Instance.HasEvolvedCharacter && FTUXManager.Instance.UpgradeMissionsCompleted)
                {
                    global::Telemetry.FTUX_Completed();
                }

                m_EvolvePopup.PopupAnimator.ClosePopupForEvolve(() =>
                {
                    StartEvolveAnimation();
                });

                m_PlayerCarsDataManager.Evolve(m_CurrentCharacter);
                m_EvolveButtonGlowLayer.gameObject.SetActive(false);

            }
            else
            {
                m_EvolvePopup.ShowUI(true);
                Singleton<UpsellController>.Instance.ShowGemPacksUpsell(m_PlayerCarsDataManager.NextEvolvePrice(m_CurrentCharacter));
            }
        }
        # endregion

        # region Buy Button

        /// <summary>
        /// Checks funds for the focused character's price. Short hard currency plays a sound and
        /// opens the gem upsell; short soft currency only plays the sound. Both cases return before
        /// unlocking. A null currency type, or any other type, reaches the unlock without this
        /// check.
        /// </summary>
        private void OnBuyButtonFired()
        {
            Type currencyType;
            int cost = Singleton<CharacterPurchasingDataManager>.Instance.GetPurchasingPriceForCharacter(m_CurrentCharacter, out currencyType);

            if (currencyType != null)
            {
                int available = Currencies.PlayerFunds.GetAmount(currencyType);

                if (currencyType == typeof(HardCurrency) && available < cost)
                {
                    SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI.UIAudioController.Play(UIAudioController.eAudioClipType.STORE_NOT_ENOUGH);
                    Singleton<UpsellController>.Instance.ShowGemPacksUpsell(cost);
                    return;
                }
                else if (currencyType == typeof(SoftCurrency) && available < cost)
                {
                    SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI.UIAudioController.Play(UIAudioController.eAudioClipType.STORE_NOT_ENOUGH);
                    return;
                }
            }

            SingletonComponent<PlayerCarsDataManager>.Instance.UnlockCar(m_CurrentCharacter, true);

            // When the purchase came through PurchasedCharacterWithMoney, the animation waits for
            // ViewFocusGained instead of the locked popup.
            if (!m_WaitForFocusToUpdateVisuals)
            {
                // Disabling Touch inputs until Locked Popup is dismissed
                TouchManager.Instance.IsHandlingTouches = false;
                m_LockedPopup.StartPurchaseAnimation(OnLockedPopupClosed);
            }
        }

        /// <summary>
        /// Runs after the locked popup's purchase animation. It starts the unlock animation with
        /// the level-up sound disabled, because the character was not owned before.
        /// </summary>
        private void OnLockedPopupClosed()
        {
            SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI.UIAudioController.Play(UIAudioController.eAudioClipType.CHARACTER_UNLOCK);
            StartEvolveAnimation(false);
        }

        #endregion

        # region Stat Renderer Functionality

        /// <summary>
        /// Begins the evolve animation of the currently-selected character
        /// </summary>
        private void StartEvolveAnimation(bool previouslyUnlocked = true)
        {
            // Does nothing without a focused panel. It shows the stat bars, rewires the timeline
            // events, plays the evolve clip and starts the panel's unlock sequence. A timeout of
            // the director duration plus 0.05 seconds is scheduled as a fallback end.
            if (m_CharacterPanelInFocus  != null)
            {
                m_StatBarsAnchor.gameObject.SetActive(true);

                // Level up animation setup
                m_UpgradeTimelineEvents.ResetSequence();
                RegisterUpgradeTimelineEvents();

                // The level-up sound plays only when an owned character evolves; a fresh purchase
                // passes false.
                m_LevelUpSound.enabled = previouslyUnlocked;
                List<UIAudioController.eAudioClipType> sequence = new List<UIAudioController.eAudioClipType>();
                sequence.Add(UIAudioController.eAudioClipType.EVOLVE);
                SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI.UIAudioController.PlayInSequence(sequence);

                m_CharacterPanelInFocus.Evolve(m_TimelineDirector, m_UnlockSequence);
                m_DelayCallID = DelayCall.BySeconds((float) m_TimelineDirector.duration + 0.05f, EvolveAnimationTimeDone, string.Empty);
            }
        }

        /// <summary>
        /// Acts only when the render anchor is not already under the focused panel. It schedules
        /// the move for the next frame and shows the stat bars only for an owned character. It
        /// replays the stat reveal from the start unless revealStats is false, as it is after an
        /// unlock sequence.
        /// </summary>
        private void ReanchorToPanelInFocus(bool revealStats = true)
        {
            // Check if player owns this character
            bool isCharacterUnlocked = IsCharacterUnlocked(m_CurrentCharacter);

            if (m_CharacterPanelInFocus != null && m_StatDisplayRenderAnchor.parent != m_CharacterPanelInFocus.transform)
            {
                // The statrenderer reanchors in the expected frame, so we must wait a frame until the new anchor can be
                // reliably grabbed
                DelayCall.ByOneFrame(RepositionAnchor);    

                // Hide the stats if this character is still locked
                m_StatBarsAnchor.gameObject.SetActive(isCharacterUnlocked);

                if (revealStats && isCharacterUnlocked)
                {
                    m_TimelineDirector.Stop();
                    m_TimelineDirector.Play(m_StatRevealSequence);
                }
            }
        }

        /// <summary>
        /// Moves the anchor back under its initial parent while keeping its current world position,
        /// so the render stays where the timeline left it.
        /// </summary>
        private void DeparentRenderTextureAnchor()
        {
            Vector3 anchor = m_StatDisplayRenderAnchor.position;

            m_StatDisplayRenderAnchor.parent = m_RenderTextureInitialParent;

            m_StatDisplayRenderAnchor.position = anchor;
        }

        /// <summary>
        /// Hides the anchor and returns it to the parent and world position cached in Start.
        /// </summary>
        private void DeactivateRenderTextureAnchor()
        {
            m_StatDisplayRenderAnchor.gameObject.SetActive(false);

            // Revert the evolve rendering deparent and reposition.
            m_StatDisplayRenderAnchor.parent = m_RenderTextureInitialParent;
            m_StatDisplayRenderAnchor.position = m_InitialPosition;
        }

        /// <summary>
        /// Start of timeline while unlocking a character
        /// </summary>
        private void OnUnlockSequenceBegin()
        {

            // Touch input stays off from here until OnUnlockSequenceEnded runs, whether triggered
            // by the timeline or by the timeout.
            DeparentRenderTextureAnchor();
            m_CharacterPanelInFocus.EnabledChargedEffect(false);
            TouchManager.Instance.IsHandlingTouches = false;
        }

        /// <summary>
        /// End of timeline while unlocking a character
        /// </summary>
        private void OnUnlockSequenceEnded()
        {
            // Cancel the time out call
            DelayCallUtilities.SafeCancel(ref m_DelayCallID);

            // Level up animation cleanup
            ClearUpgradeTimelineEvents();

            ReanchorToPanelInFocus(false);
            m_CharacterPanelInFocus.EnabledChargedEffect(true);
            TouchManager.Instance.IsHandlingTouches = true;
            m_EvolvePopup.ShowUI(true);

            UpdateStatsVisual();
            UpdateVisuals();

            // Process next character sequence if needed
            if (m_OnUnlockSequenceDone != null)
            {
                // The callback is cleared before it runs, so it can assign a new callback for the
                // next character without that callback being erased afterwards.
                Action toPerform = m_OnUnlockSequenceDone;
                m_OnUnlockSequenceDone = null;

                toPerform();
            }
        }

        private CarUtilities.eCars? GetNewlyAffordableCharacter()
        {
            PlayerCarsDataManager playerCarsDataManager = SingletonComponent<PlayerCarsDataManager>.Instance;
            CarUtilities.eCars? characterUnlocked = null;

            // Loop through each character, get price, and determine if:
            // (1) They are unlocked already - in which case, skip because we have already seen the "afford" status
            // (2) The cost is less than what the player can afford - proceed with playing sequence.
            foreach (CarUtilities.eCars character in Enum.GetValues(typeof(CarUtilities.eCars)))
            {
                // Do not show the progression if already unlocked
                bool isCharacterUnlocked = IsCharacterUnlocked(character);

                // Retrieve actual price of the car and compare with the player's available currency
                Type currencyType;
                int cost = Singleton<CharacterPurchasingDataManager>.Instance.GetPurchasingPriceForCharacter(character, out currencyType);

                if (currencyType != null)
                {
                    int available = Currencies.PlayerFunds.GetAmount(currencyType);
                    bool canAfford = (cost <= available);
                    bool hasBeenSeenOnce = SaveManager.Instance.Load(string.Format(CAN_AFFORD_SEQUENCE_SEEN_KEY, character), false);

                    // We only care if the player has not unlocked the character
                    // and if the player could afford the character, and sequence has not been seen yet.
                    if (!isCharacterUnlocked && canAfford && !hasBeenSeenOnce)
                    {
                        characterUnlocked = character;
                        break;
                    }
                }
            }

            if (!characterUnlocked.HasValue)
            {
                Singleton<UpsellController>.Instance.HaveNewlyAffordCharacter = false;
            }
            else
            {
                Singleton<UpsellController>.Instance.HaveNewlyAffordCharacter = true;
            }

            return characterUnlocked;
        }

        /// <summary>
        /// Ownership is checked through the car data that the data manager returns for the enum
        /// value.
        /// </summary>
        private static bool IsCharacterUnlocked(CarUtilities.eCars car)
        {
            // Check if player owns this character
            PlayerCarsDataManager playerCarsDataManager = SingletonComponent<PlayerCarsDataManager>.Instance;
            return playerCarsDataManager.HasUnlockedCharacter(playerCarsDataManager.GetCarData(car));
        }


        /// <summary>
        /// Registers the required events to handle the stat upgrade timelines.
        /// Different from RegisterUnlockTimelines, as unlock vs upgrade timelines handle the In and Out of
        /// stats differently.
        /// </summary>
        private void RegisterUpgradeTimelineEvents()
        {
            // De-register all timeline events first, just in case we haven't cleared these yet
            ClearUpgradeTimelineEvents();
            m_UpgradeTimelineEvents.OnSequenceStarted += OnUnlockSequenceBegin;
            m_UpgradeTimelineEvents.OnSequenceEnded += OnUnlockSequenceEnded;
            m_UpgradeTimelineEvents.OnUpdateLevel += UpdateCharacterVisualsAnimated;
            m_UpgradeTimelineEvents.OnFadeInStats += m_EvolvePopup.PopupAnimator.EnableFades;
            m_UpgradeTimelineEvents.OnUpdateBlasterStat += m_BlasterStatBar.ResetStatBarVisualState;
            m_UpgradeTimelineEvents.OnUpdateArmourStat += m_ArmourStatBar.ResetStatBarVisualState;
        }

        /// <summary>
        /// Removing a handler that was never added has no effect, so this can run at any time,
        /// including from OnDestroy.
        /// </summary>
        private void ClearUpgradeTimelineEvents()
        {
            // Deregister all timeline events
            m_UpgradeTimelineEvents.OnSequenceStarted -= OnUnlockSequenceBegin;
            m_UpgradeTimelineEvents.OnSequenceEnded -= OnUnlockSequenceEnded;
            m_UpgradeTimelineEvents.OnUpdateLevel -= UpdateCharacterVisualsAnimated;
            m_UpgradeTimelineEvents.OnFadeInStats -= m_EvolvePopup.PopupAnimator.EnableFades;
            m_UpgradeTimelineEvents.OnUpdateBlasterStat -= m_BlasterStatBar.ResetStatBarVisualState;
            m_UpgradeTimelineEvents.OnUpdateArmourStat -= m_ArmourStatBar.ResetStatBarVisualState;
        }

        /// <summary>
        /// Handler for the timeline's level update event; it animates the level visual.
        /// </summary>
        private void UpdateCharacterVisualsAnimated()
        {
            UpdateVisuals(true);
        }

        /// <summary>
        /// Only turns the glow on, and only after the first evolve has happened, when the character
        /// can evolve and enough hard currency is held. Start and OnEvolveButtonFired are what turn
        /// it off.
        /// </summary>
        private void UpdateVisualGlow(IFunds funds)
        {
            if (m_EvolveButtonGlowLayer != null
            && SingletonComponent<FTUXManager>.Instance.HasEvolvedCharacter
            && m_PlayerCarsDataManager.CanEvolve(m_CurrentCharacter)
            && SingletonComponent<PlayerCarsDataManager>.Instance.HasRequiredHardCurrency(m_CurrentCharacter, HardCurrency.eHardCurrencyPurchaseType.EVOLVE))
            {
                if (!m_EvolveButtonGlowLayer.gameObject.activeInHierarchy
                || !m_EvolveButtonGlowLayer.IsEnabled)
                {
                    m_EvolveButtonGlowLayer.IsEnabled = true;
                    m_EvolveButtonGlowLayer.gameObject.SetActive(true);
                }
            }
        }

        // If the animation times out for some reason, fire events to free up locked touches
        private void EvolveAnimationTimeDone()
        {
            // If the end event already fired, this does nothing, so the end logic runs once per
            // sequence.
            if (!m_UpgradeTimelineEvents.IsSequenceEnded)
            {
                OnUnlockSequenceEnded();
            }
        }

        /// <summary>
        /// Runs one frame after ReanchorToPanelInFocus. It shows the anchor under the focused
        /// panel, resets it to the cached world position and sets the local scale to 1.
        /// </summary>
        private void RepositionAnchor()
        {
            m_StatDisplayRenderAnchor.gameObject.SetActive(true);
            m_StatDisplayRenderAnchor.parent = m_CharacterPanelInFocus.transform;

            m_StatDisplayRenderAnchor.position = m_InitialPosition;
            m_StatDisplayRenderAnchor.localScale = Vector3.one;
        }

        #endregion
    }
}
