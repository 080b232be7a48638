/*
 * Guides the first-time-user flow on the character select screen by choosing highlights, hints and
 * scroll arrows from FTUXManager progress. Init must run first: it stores the nav bar, stat
 * display and highlighter that every other method uses, and it runs SetFTUXState once the nav bar
 * has finished showing. The FTUX state is checked in a fixed order: the third-loop upgrade and
 * evolve steps, then the narrative popup, then the forced purchase of a second character, and
 * otherwise free browsing with arrows. The forced purchase is split across
 * ForceUnlockSecondCharacter and OnScrollerSnap, which share m_ForcingCharacterPurchase. The
 * evolve step hooks the evolve button until it is pressed once.
 */
using TelraTia.BBDrift.Character;
using TelraTia.BBDrift.FTUX;
using UnityEngine;
using UnityEngine.SceneManagement;
using TelraTia.BBDrift.Configs;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.Common;

namespace TelraTia.BBDrift
{
    public class CharacterSelectFTUXHandler : MonoBehaviour
    {
        // Graphical objects
        [SerializeField]
        private GameObject m_BuyButtonVisuals;
        [SerializeField]
        private GameObject m_StatDisplayRenderTexture;
        [SerializeField]
        private Transform m_BlasterHighlightAnchor;
        [SerializeField]
        private Transform m_ArmourHighlightAnchor;
        [SerializeField]
        private LayerMask m_StatDisplayLayer;
        [SerializeField]
        private HintGuide m_HintGuide;
        [SerializeField]
        private ScrollItemController m_Scroller;
        [SerializeField]
        private UIPanel[] m_Arrows;
        [SerializeField]
        private Transform m_SettingsButton;
        [SerializeField]
        private EventButton m_EventButton;

        // Other objects
        private Highlighter m_Highlighter;
        private StatDisplay m_StatDisplay;
        private NavBarUI m_NavBar;

        // Logic states
        public bool HasShownNarrativePanelsThisLoop { get; private set; }
        /// <summary>
        /// Set only while the forced scroll to the second character is in progress. It lets
        /// OnScrollerSnap act on that single snap and ignore all others.
        /// </summary>
        private bool m_ForcingCharacterPurchase;

        public void Init(NavBarUI navbar, StatDisplay statDisplay)
        {
            m_NavBar = navbar;
            m_StatDisplay = statDisplay;
            m_Highlighter = ServiceLocator.Highlighter;

            // The dimming overlay is on whenever the nav bar is hidden.
            m_Highlighter.SetOverlay(!m_NavBar.IsNavBarVisible);
            m_NavBar.UpdateButtonStates();
            // The FTUX state is applied only after the nav bar's show finishes, so highlights
            // target visible buttons.
            m_NavBar.Show(() => SetFTUXState(), true);
        }

        public void RefreshFTUX()
        {
            SetFTUXState();
        }

        public void OnUpgradePurchased()
        {
            m_NavBar.UIAudioController.Play(UIAudioController.eAudioClipType.STAT_UPGRADE);
            // Once the character has been evolved, an upgrade purchase only plays the upgrade
            // sound.
            if (!SingletonComponent<FTUXManager>.Instance.HasEvolvedCharacter)
            {
                CheckForEvolveFTUX();

                if (!SaveManager.IsInstanceNull)
                {
                    // We want to incrementally save when doing FTUX
                    SaveManager.Instance.Save();
                }
            }
        }

        public void OnUnlockSequenceDone()
        {
            m_NavBar.ShowMissionNotifications();
            m_EventButton.ShowEventNotifications();
            ClearHighlights();
            StopAllHints();
        }

        /// <summary>
        /// Returns true only when the evolve popup was highlighted and hooked. Every other branch
        /// returns false, including the one where the evolve step is reached but hard currency is
        /// short.
        /// </summary>
        public bool CheckForEvolveFTUX()
        {
            // If we haven't evolved the FTUX character, have a sufficient amount of coins to spend, and have finished any additional required FTUX missions, then maximally highlight the stat display panel
            if (!SingletonComponent<FTUXManager>.Instance.HasEvolvedCharacter && SingletonComponent<FTUXManager>.Instance.UpgradeMissionsCompleted)
            {
                if (SingletonComponent<PlayerCarsDataManager>.Instance.HasRequiredHardCurrency(SingletonComponent<FTUXManager>.Instance.StartingCharacter, HardCurrency.eHardCurrencyPurchaseType.EVOLVE))
                {
                    ClearHighlights();
                    m_Highlighter.Highlight(m_StatDisplay.EvolvePopup.transform);
                    m_Highlighter.Highlight(m_SettingsButton);

                    // Removing the handler before adding it keeps repeated calls to a single
                    // subscription.
                    m_StatDisplay.EvolvePopup.EvolveButton.ButtonFiredResponse -= OnFTUXEvolveStarted;
                    m_StatDisplay.EvolvePopup.EvolveButton.ButtonFiredResponse += OnFTUXEvolveStarted;
                    return true;
                }
                else
                {
                    // When currency is short, the player is left free to browse the other cars
                    // instead of being pointed at evolve.
                    ClearHighlights();
                    StopAllHints();
                    ShowArrows(true);
                }
            }
            // Highlight the appropriate upgrade mission FTUX button
            else if (!SingletonComponent<FTUXManager>.Instance.BlasterUpgradeMissionCompleted)
            {
                ClearHighlights();
                m_Highlighter.Highlight(m_BlasterHighlightAnchor);
                m_Highlighter.Highlight(m_SettingsButton);
            }
            else if (!SingletonComponent<FTUXManager>.Instance.ArmourUpgradeMissionCompleted)
            {
                ClearHighlights();
                m_Highlighter.Highlight(m_ArmourHighlightAnchor);
                m_Highlighter.Highlight(m_SettingsButton);
            }
            else
            {
                // When both upgrade missions are done and the character has evolved, nothing is
                // highlighted and browsing is allowed.
                ShowArrows(true);
            }

            return false;
        }

        public void ForceUnlockSecondCharacter()
        {
            m_Highlighter.SetOverlay(true);

            m_ForcingCharacterPurchase = true;
            // The target index comes from the hint guide's position for the forced-purchase
            // character. Touch input is off until OnScrollerSnap, so the player can't scroll away
            // during the move.
            m_Scroller.ScrollTo(3500, m_HintGuide.GetCharacterScrollerIndex(SingletonComponent<FTUXManager>.Instance.ForcedPurchaseCharacter));
            SingletonComponent<TouchManager>.Instance.IsHandlingTouches = false;
        }

        public void StartForcedPurchaseCharacterFlow()
        {
            // The free currency popup is offered at most once, guarded by the save flag. After
            // that, the upsell appears only if the character can be unlocked; otherwise nothing
            // happens.
            if (!SaveManager.Instance.FTUXhasReceivedSecondCharCurrency && SingletonComponent<FTUXManager>.Instance.GiveFreeCurrencyForSecondCharacter)
            {
                FlowManager.Instance.TriggerAction("GO_TO_FREE_HARD_CURRENCY_POPUP", null, null, LoadSceneMode.Additive);
            }
            else
            {
                if (SingletonComponent<PlayerCarsDataManager>.Instance.CanUnlock(SingletonComponent<FTUXManager>.Instance.ForcedPurchaseCharacter))
                {
                    Singleton<UpsellController>.Instance.ShowFTUXCharacterUpsell();
                }
            }
        }


        public void OnScrollerSnap()
        {
            if (m_ForcingCharacterPurchase)
            {
                // The flag is cleared before anything else, so later snaps don't highlight the buy
                // button again.
                m_ForcingCharacterPurchase = false;
                HighlightBuyButton();
                SingletonComponent<TouchManager>.Instance.IsHandlingTouches = true;
            }
        }

        public void OnNarrativeStarted()
        {
            ClearHighlights();
            StopAllHints();
        }

        private void SetFTUXState()
        {
            // The state is reset first so each branch starts with no highlights and no arrows.
            ClearHighlights();
            ShowArrows(false);

            if (SingletonComponent<FTUXManager>.Instance.CurrentPhase == eFTUXStateId.THIRD_LOOP_STATE)
            {
                StopAllHints();
                // If the player has completed the second mission, take them to the upgrade vehicle picture button
                if (SingletonComponent<FTUXManager>.Instance.HasCompletedSecondMission)
                {
                    ClearHighlights();
                    // Highlight the appropriate upgrade mission FTUX button
                    if (!SingletonComponent<FTUXManager>.Instance.BlasterUpgradeMissionCompleted)
                    {
                        m_Highlighter.Highlight(m_BlasterHighlightAnchor);
                        m_Highlighter.Highlight(m_SettingsButton);
                    }
                    else if (!SingletonComponent<FTUXManager>.Instance.ArmourUpgradeMissionCompleted)
                    {
                        m_Highlighter.Highlight(m_ArmourHighlightAnchor);
                        m_Highlighter.Highlight(m_SettingsButton);
                    }

                    // CheckForEvolveFTUX then decides again and clears these highlights in most of
                    // its branches, so evolve takes priority once it is available.
                    CheckForEvolveFTUX();
                }
                else
                {
                    ClearHighlights();
                    // Before the second mission, the player is pointed at the mission button.
                    m_Highlighter.Highlight(m_NavBar.MissionButton.transform);
                    m_Highlighter.Highlight(m_SettingsButton);
                }
            }
            // Get story panels going
            else if (SingletonComponent<FTUXManager>.Instance.CurrentPhase >= eFTUXStateId.FOURTH_LOOP_STATE && !SaveManager.Instance.FTUXHasSeenNarrative && Singleton<BossDataManager>.Instance.UpdateDifficultyLevel() > 1)
            {
                m_NavBar.HideMissionNotifications();
                m_EventButton.HideEventNotifications();
                StartNarrative();
            }
            // Start forced flows for second character purchase
            else if (SingletonComponent<FTUXManager>.Instance.CurrentPhase >= eFTUXStateId.FOURTH_LOOP_STATE && SingletonComponent<FTUXManager>.Instance.HasSecondCharacterToUnlock && Singleton<BossDataManager>.Instance.UpdateDifficultyLevel() > 1)
            {
                m_NavBar.HideMissionNotifications();
                m_EventButton.HideEventNotifications();
                StartForcedPurchaseCharacterFlow();
            }
            else
            {
                ClearHighlights();
                ShowArrows(true);
            }
        }

        private void StopAllHints()
        {
            m_HintGuide.StopAllHint();
        }

        private void ClearHighlights()
        {
            m_Highlighter.ClearHighlights();
        }

        private void ShowArrows(bool show)
        {
            if(m_Arrows != null)
            {
                // Each arrow panel is shown or hidden with the same animate flag set to true.
                for (int i = 0; i < m_Arrows.Length; i++)
                {
                    if (show)
                    {
                        m_Arrows[i].Show(true);
                    }
                    else
                    {
                        m_Arrows[i].Hide(true);
                    }
                }
            }
        }


        private void ToggleStatRenderTexture(bool isOn)
        {
            // Stat display camera UI (render texture) ignores the stat display layer, since it is not attached to our dummy character
            if (isOn)
            {
                // Clearing the layer's bits stops the GUI camera from drawing the stat display
                // layer directly while the render texture shows it. Turning off sets those bits
                // again.
                CameraManager.Instance.GUICamera.cullingMask &= ~m_StatDisplayLayer;
                m_StatDisplayRenderTexture.SetActive(true);
            }
            else
            {
                CameraManager.Instance.GUICamera.cullingMask |= m_StatDisplayLayer;
                m_StatDisplayRenderTexture.SetActive(false);
            }
        }

        private void OnFTUXEvolveStarted()
        {
            // The handler unsubscribes itself, so each subscription made in CheckForEvolveFTUX
            // runs once.
            m_StatDisplay.EvolvePopup.EvolveButton.ButtonFiredResponse -= OnFTUXEvolveStarted;
            // Give rest of the previews a chance to be interactable so the player can look at every car
            ShowArrows(true);
            // Stop specific highlight, but keep board highlight enabled
            ClearHighlights();
            StopAllHints();

            m_NavBar.UpdateButtonStates();

            if (!SaveManager.IsInstanceNull)
            {
                // We want to incrementally save when doing FTUX
                SaveManager.Instance.Save();
            }
        }

        // Let all panels be previewed during story beats
        private void StartNarrative()
        {
            ClearHighlights();
            m_NavBar.Show();
            // This flag is only ever set to true in this class; no method here resets it.
            HasShownNarrativePanelsThisLoop = true;
            FlowManager.Instance.TriggerAction("GO_TO_NARRATIVE_POPUP", null, null, LoadSceneMode.Additive);
        }

        private void HighlightBuyButton()
        {
            ClearHighlights();
            StopAllHints();
            // The buy button and settings button are highlighted, and the hint points at the
            // starting character.
            m_HintGuide.PlayHint(HintGuide.eHintButton.Action);
            m_Highlighter.Highlight(m_BuyButtonVisuals.transform);
            m_Highlighter.Highlight(m_SettingsButton);
            m_HintGuide.SetHint(SingletonComponent<FTUXManager>.Instance.StartingCharacter);
        }
    }
}
