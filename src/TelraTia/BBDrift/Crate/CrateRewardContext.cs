/*
 * Runs the crate reward screen by driving a set of CrateRewardState states that step from intro
 * through reveal, idle, opening and on to the end, moving to the next one when the player skips.
 * StartRewardSequence is the entry point. It swaps in the crate prefab, rebinds every state's
 * timeline to it, picks which currency icons to show and then enters the intro state.
 * SetInitialValues should run first, because CompleteSequence adds the reward onto those stored
 * totals. The nav bar counters have their own animation switched off from the start of the
 * sequence until CompleteSequence turns it back on.
 */
using System;
using System.Collections.Generic;
using TelraTia.BudgeAnimations;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.Playables;
using UnityEngine.UI;
using TMPro;
using TelraTia.BBDrift.Utilities;
using TelraTia.BBDrift.Utilities.Cameras;
using TelraTia.BBDrift.WorldWideEvents;
using TelraTia.BBDrift.TextUtilities;
using TelraTia.BBDrift.Timeline;

namespace TelraTia.BBDrift.Crate
{
    /// <summary>
    /// The screen controller for one crate opening; it owns the crate and platform animators, the
    /// three currency icons and their particles, and the reward being shown.
    /// </summary>
    public class CrateRewardContext : Context
    {
        #region Private Vars
        /// <summary>
        /// Offset added to the crate's cached local position to move it out of view upward;
        /// ShowCrate(true) removes it again.
        /// </summary>
        private static readonly Vector3 OFFSCREEN_CRATE_POSITION = new Vector3(0, 3000f, 0);
        /// <summary>
        /// Offset that moves the platform out of view downward, the opposite way to the crate.
        /// </summary>
        private static readonly Vector3 OFFSCREEN_PLATFORM_POSITION = new Vector3(0, -3000, 0);
        #endregion

        #region Inspector
        [Header("Crate")]
        [SerializeField] private BudgeAnimator m_CrateAnimator = null;
        [SerializeField] private BudgeAnimator m_PlatformAnimator = null;
        [SerializeField] private TimelineFade m_CrateFade = null;
        [SerializeField] private HighlightLocalizedText m_RewardText = null;
        [SerializeField] private HighlightLocalizedText m_Subtitle = null;
        [SerializeField] private MultiColorRampInitilizer m_CrateColorRamp = null;

        [Header("Currency")]
        [FormerlySerializedAs("m_EnergonIcon")]
        [SerializeField] private FreeCrateCurrencyRewardIcon m_HardCurrencyIcon = null;
        [FormerlySerializedAs("m_EnergonParticle")]
        [SerializeField] private ParticleSystem m_HardCurrencyParticle = null;

        [FormerlySerializedAs("m_BoltIcon")]
        [Space]
        [SerializeField] private FreeCrateCurrencyRewardIcon m_SoftCurrencyIcon = null;
        [FormerlySerializedAs("m_BoltParticle")]
        [SerializeField] private ParticleSystem m_SoftCurrencyParticle = null;

        [Space]
        [SerializeField] private FreeCrateCurrencyRewardIcon m_FuelIcon = null;
        [SerializeField] private ParticleSystem m_FuelParticle = null;

        [Space]
        [SerializeField] private Transform m_LeftRevealExtent = null;
        [SerializeField] private Transform m_RightRevealExtent = null;

        [Header("Full Screen Button")]
        [SerializeField] private UIButton m_SkipButton = null;

        [Header("Crate visuals")]
        [SerializeField] private GameObject m_FreeCratePrefab = null;
        [SerializeField] private GameObject m_DecepticonCratePrefab = null;
        #endregion

        #region Properties
        /// <summary>
        /// Read after InitializeCrateVisual, this is the spawned prefab's animator and no longer
        /// the one set in the inspector.
        /// </summary>
        public BudgeAnimator CrateAnimator { get { return m_CrateAnimator; } }
        /// <summary>
        /// Returns the live list, not a copy, holding the fuel, soft and hard currency icons that
        /// have a reward, in that order.
        /// </summary>
        public List<FreeCrateCurrencyRewardIcon> ActiveRewardIcons { get { return m_RewardIcons; } }
        public CrateConfig.sRewardInfo RewardInfo { get { return m_RewardInfo; } }
        /// <summary>
        /// Invoked by CompleteSequence with the finished reward and the crate visual it used.
        /// </summary>
        public System.Action<CrateConfig.sRewardInfo, CrateConfig.VisualType> SequenceComplete { get; set; }
        /// <summary>
        /// Is null when no state is current or when the current state is not a CrateRewardState.
        /// </summary>
        public CrateRewardState CurrentCrateRewardState { get { return m_CurrentState as CrateRewardState; } }
        #endregion

        #region Private Vars
        /// <summary>
        /// Copy of the reward passed to StartRewardSequence; the icons, counters and completion
        /// callback all read from it.
        /// </summary>
        private CrateConfig.sRewardInfo m_RewardInfo = new CrateConfig.sRewardInfo();

        /// <summary>
        /// Currency totals from before this crate. CompleteSequence adds the reward to them and
        /// forces the counters to the result, so a second crate shown after that starts from the
        /// new totals.
        /// </summary>
        private CrateConfig.sRewardInfo m_InitialAmountForCurrentCrate = new CrateConfig.sRewardInfo();

        private CrateConfig.VisualType m_CrateVisual = CrateConfig.VisualType.NORMAL;
        /// <summary>
        /// Filled by InitializeRewardIcons with no more than three entries, one for each currency
        /// type.
        /// </summary>
        private List<FreeCrateCurrencyRewardIcon> m_RewardIcons = new List<FreeCrateCurrencyRewardIcon>();
        /// <summary>
        /// Local positions cached in Awake. ShowCrate moves the crate and platform between these
        /// positions and the offscreen offsets.
        /// </summary>
        private Vector3 m_InitialCratePosition = new Vector3();
        private Vector3 m_InitialPlatformPosition = new Vector3();

        /// <summary>
        /// Colour ramp profile names for each visual. The DECEPTICON entry is formatted with the
        /// last defeated boss id and the EVENT entry with the one-based tier, so EVENT at tier 2
        /// gives "Event_Tier_3".
        /// </summary>
        private Dictionary<CrateConfig.VisualType, string> m_CrateVisualDict = new Dictionary<CrateConfig.VisualType, string>()
        {
            { CrateConfig.VisualType.LUCKY, "Lucky_Visual" },
            { CrateConfig.VisualType.NORMAL, "Normal_Visual" },
            { CrateConfig.VisualType.SMALL, "Small_Visual" },
            { CrateConfig.VisualType.DECEPTICON, "Decepticon_Visual_{0}" },
            { CrateConfig.VisualType.EVENT, "Event_Tier_{0}" },
        };
        #endregion

        #region Unity methods
        /// <summary>
        /// Hooks Skip to both the full-screen button and the back button, so either input moves the
        /// sequence forward one step.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();

            if (m_SkipButton != null)
            {
                m_SkipButton.ButtonFiredResponse += Skip;
            }

            // This is a plain assignment, so it replaces whatever back-button handler was set
            // before, and OnDestroy clears it to null instead of restoring the old one.
            FlowManager.Instance.OnBackButtonPressed = Skip;

            // These positions must be cached before anything moves the crate or platform, because
            // ShowCrate(true) restores exactly these values.
            m_InitialCratePosition = m_CrateAnimator.transform.localPosition;
            m_InitialPlatformPosition = m_PlatformAnimator.transform.localPosition;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            if (m_SkipButton != null)
            {
                m_SkipButton.ButtonFiredResponse -= Skip;
            }

            FlowManager.Instance.OnBackButtonPressed = null;
        }
        #endregion

        #region Private/Protected methods

        /// <summary>
        /// Order matters here. The visual is built before the state is set because
        /// InitializeCrateVisual rebinds every state's timeline to the new crate, and the icons
        /// need their start positions before the intro leads into the reveal.
        /// </summary>
        public void StartRewardSequence(CrateConfig.sRewardInfo rewardInfo, CrateConfig.VisualType visual, int eventTier = 0)
        {
            // Stops the nav bar counters from animating on their own while the reward runs;
            // CompleteSequence turns this back on.
            if (!SingletonComponent<PersistentObjectManager>.IsInstanceNull)
            {
                var pom = SingletonComponent<PersistentObjectManager>.Instance;
                pom.PersistentNavBarUI.HardCurrencyCounter.AnimateCounter = false;
                pom.PersistentNavBarUI.SoftCurrencyCounter.AnimateCounter = false;
                pom.PersistentNavBarUI.FuelCounter.AnimateCounter = false;
            }

            m_RewardInfo = rewardInfo;
            InitializeCrateVisual(visual, eventTier);
            InitializeRewardIcons();
            SetCurrentState(eCrateRewardStateId.INTRO_STATE);
            UpdateRewardText(rewardInfo.CrateType);
        }

        /// <summary>
        /// Stores the pre-reward totals and shows them on the counters right away, so the reward
        /// later counts up from these numbers.
        /// </summary>
        public void SetInitialValues(CrateConfig.sRewardInfo initialValues)
        {
            m_InitialAmountForCurrentCrate = initialValues;

            SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI.SoftCurrencyCounter.ForceAmount(initialValues.SoftCurrency);
            SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI.FuelCounter.ForceAmount(initialValues.Fuel);
            SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI.HardCurrencyCounter.ForceAmount(initialValues.HardCurrency);
        }

        /// <summary>
        /// Called when one icon's sequence finishes. It animates the matching nav bar counter and
        /// plays that currency's particle burst at the counter. Each check is a separate if, so an
        /// icon that matches none of the three does nothing.
        /// </summary>
        public void OnRewardIconSequenceComplete(FreeCrateCurrencyRewardIcon icon)
        {
            Vector3 pos = Vector3.zero;
            NavBarUI ui = SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI;

            if (icon == m_HardCurrencyIcon)
            {
                // Hard and soft currency add their bonus to the amount; fuel has no bonus field
                // and uses only the base amount.
                ui.HardCurrencyCounter.AnimateTo(m_RewardInfo.HardCurrency + m_RewardInfo.HardCurrencyBonus, false, true);

                pos = ui.HardCurrencyCounter.transform.position;
                // Moves the particle to the counter's x and y while keeping its own z, so the
                // burst stays at the same depth in the scene.
                pos.z = m_HardCurrencyParticle.transform.position.z;
                m_HardCurrencyParticle.transform.position = pos;
                m_HardCurrencyParticle.Play();
            }

            if (icon == m_SoftCurrencyIcon)
            {
                ui.SoftCurrencyCounter.AnimateTo(m_RewardInfo.SoftCurrency + m_RewardInfo.SoftCurrencyBonus, false, true);

                pos = ui.SoftCurrencyCounter.transform.position;
                pos.z = m_SoftCurrencyParticle.transform.position.z;
                m_SoftCurrencyParticle.transform.position = pos;
                m_SoftCurrencyParticle.Play();
            }

            if (icon == m_FuelIcon)
            {
                ui.FuelCounter.AnimateTo(m_RewardInfo.Fuel, false, true);

                pos = ui.FuelCounter.transform.position;
                pos.z = m_FuelParticle.transform.position.z;
                m_FuelParticle.transform.position = pos;
                m_FuelParticle.Play();
            }
        }

        /// <summary>
        /// Moves both the crate and the platform together; hiding adds the offsets, so a crate
        /// cached at (0, 100, 0) goes to (0, 3100, 0).
        /// </summary>
        public void ShowCrate(bool show)
        {
            if (show)
            {
                m_CrateAnimator.transform.localPosition = m_InitialCratePosition;
                m_PlatformAnimator.transform.localPosition = m_InitialPlatformPosition;
            }
            else
            {
                m_CrateAnimator.transform.localPosition = m_InitialCratePosition + OFFSCREEN_CRATE_POSITION;
                m_PlatformAnimator.transform.localPosition = m_InitialPlatformPosition + OFFSCREEN_PLATFORM_POSITION;
            }
        }

        /// <summary>
        /// Adds this crate's reward to the stored totals and forces the counters to them. Example:
        /// soft 100 at the start, with a reward of 50 and a bonus of 10, forces 160. After that it
        /// turns counter animation back on. The callback runs before the totals are updated.
        /// </summary>
        public void CompleteSequence()
        {
            if (SequenceComplete != null)
            {
                SequenceComplete(m_RewardInfo, m_CrateVisual);
            }

            m_InitialAmountForCurrentCrate.Fuel += m_RewardInfo.Fuel;
            m_InitialAmountForCurrentCrate.HardCurrency += (m_RewardInfo.HardCurrency + m_RewardInfo.HardCurrencyBonus);
            m_InitialAmountForCurrentCrate.SoftCurrency += (m_RewardInfo.SoftCurrency + m_RewardInfo.SoftCurrencyBonus);

            NavBarUI ui = SingletonComponent<PersistentObjectManager>.Instance.PersistentNavBarUI;

            ui.HardCurrencyCounter.ForceAmount(m_InitialAmountForCurrentCrate.HardCurrency);
            ui.SoftCurrencyCounter.ForceAmount(m_InitialAmountForCurrentCrate.SoftCurrency);
            ui.FuelCounter.ForceAmount(m_InitialAmountForCurrentCrate.Fuel);

            if (!SingletonComponent<PersistentObjectManager>.IsInstanceNull)
            {
                var pom = SingletonComponent<PersistentObjectManager>.Instance;
                pom.PersistentNavBarUI.HardCurrencyCounter.AnimateCounter = true;
                pom.PersistentNavBarUI.SoftCurrencyCounter.AnimateCounter = true;
                pom.PersistentNavBarUI.FuelCounter.AnimateCounter = true;
            }
        }

        /// <summary>
        /// Only does its work when a colour ramp is assigned. Without one, the existing crate stays
        /// in place and only the visual type is recorded.
        /// </summary>
        private void InitializeCrateVisual(CrateConfig.VisualType visual, int tier)
        {
            m_CrateVisual = visual;

            if (m_CrateColorRamp != null)
            {
                // The new crate is spawned under the old crate's parent so it takes the same place
                // in the hierarchy.
                Transform prefabHolder = m_CrateAnimator.transform.parent;

                // The old animator's object is destroyed, and Unity defers that until the end of
                // the frame. m_CrateAnimator is then pointed at the new instance, so callers such
                // as Skip and the states reach the replacement.
                GameObject.Destroy(m_CrateAnimator.gameObject);
                GameObject prefabToSpawn = m_FreeCratePrefab;

                // DECEPTICON is the only visual that uses a separate prefab; every other visual
                // uses the free crate prefab and differs only by its colour profile.
                if (m_CrateVisual == CrateConfig.VisualType.DECEPTICON)
                {
                    prefabToSpawn = m_DecepticonCratePrefab;
                }

                GameObject cratePrefab = Instantiate(prefabToSpawn, prefabHolder);
                cratePrefab.transform.localScale = Vector3.one;
                // The Vector2 zero converts to a Vector3 zero, which sets the new crate at the
                // parent's origin.
                cratePrefab.transform.localPosition = UnityEngine.Vector2.zero;

                m_CrateAnimator = cratePrefab.GetComponent<BudgeAnimator>();

                // Every state in m_States is cast to CrateRewardState here, so a state of any
                // other type would throw. States without a timeline are skipped.
                foreach (State baseState in m_States)
                {
                    // The timelines were bound to the destroyed crate, so each one has to be
                    // pointed at the new animator object or its crate tracks would drive nothing.
                    PlayableDirector timeline = ((CrateRewardState)baseState).Timeline;

                    if (timeline != null)
                    {
                        PlayableAsset asset = ((CrateRewardState)baseState).Timeline.playableAsset;
                        List<PlayableBinding> bindings = new List<PlayableBinding>();

                        foreach (PlayableBinding binding in asset.outputs)
                        {
                            bindings.Add(binding);
                        }

                        // Looks for the output track whose stream name matches the visual enum
                        // name, for example "LUCKY".
                        PlayableBinding crateBinding = bindings.Find(x => x.streamName == m_CrateVisual.ToString());

                        // When no track has that name, Find returns a default binding whose
                        // sourceObject is null, so the code falls back to the NORMAL track.
                        if (crateBinding.sourceObject == null)
                        {
                            // fallback to normal
                            crateBinding = bindings.Find(x => x.streamName == CrateConfig.VisualType.NORMAL.ToString());
                        }

                        timeline.SetGenericBinding(crateBinding.sourceObject, m_CrateAnimator.gameObject);
                    }
                }

                // Rescans the sprites under the crate fade now that the crate's children belong to
                // the new prefab.
                m_CrateFade.FindAllSpritesInChildren();

                // Decepticon styles change per boss
                if (m_CrateVisual == CrateConfig.VisualType.DECEPTICON)
                {
                    // The DECEPTICON profile name depends on which boss the save data lists as
                    // defeated most recently.
                    string lastBossID = SaveManager.Instance.Load<string>("LastDefeatedBoss", string.Empty);
                    string visualID = string.Format(m_CrateVisualDict[m_CrateVisual], lastBossID);
                    m_CrateColorRamp.SetProfile(visualID, true);
                }
                else if (m_CrateVisual == CrateConfig.VisualType.EVENT)
                {
                    // The EVENT tier is zero-based in the code but one-based in the profile name,
                    // so tier 0 selects "Event_Tier_1".
                    string visualID = string.Format(m_CrateVisualDict[m_CrateVisual], tier + 1);//tier is indexed from 0
                    m_CrateColorRamp.SetProfile(visualID, true);
                }
                else
                {
                    m_CrateColorRamp.SetProfile(m_CrateVisualDict[visual], true);
                }
            }
        }

        /// <summary>
        /// Starts with all three icons hidden and adds only the currencies that have a positive
        /// amount. Their order here (fuel, soft, hard) sets the order of the reveal and the
        /// left-to-right layout.
        /// </summary>
        private void InitializeRewardIcons()
        {
            // The icon list is cleared on every call, so a second crate doesn't keep the icons
            // from the first.
            m_RewardIcons.Clear();
            m_HardCurrencyIcon.gameObject.SetActive(false);
            m_SoftCurrencyIcon.gameObject.SetActive(false);
            m_FuelIcon.gameObject.SetActive(false);

            if (m_RewardInfo.Fuel > 0)
            {
                m_RewardIcons.Add(m_FuelIcon);
                m_FuelIcon.RewardAmount = m_RewardInfo.Fuel;
            }

            if (m_RewardInfo.SoftCurrency > 0)
            {
                m_RewardIcons.Add(m_SoftCurrencyIcon);
                m_SoftCurrencyIcon.RewardAmount = m_RewardInfo.SoftCurrency;
                m_SoftCurrencyIcon.BonusAmount = m_RewardInfo.SoftCurrencyBonus;
            }

            if (m_RewardInfo.HardCurrency > 0)
            {
                m_RewardIcons.Add(m_HardCurrencyIcon);
                m_HardCurrencyIcon.RewardAmount = m_RewardInfo.HardCurrency;
                m_HardCurrencyIcon.BonusAmount = m_RewardInfo.HardCurrencyBonus;
            }

            // Must run after the list is built, because the layout depends on how many icons it
            // holds.
            InitializeIconStartPositions();
        }

        /// <summary>
        /// Lays the icons out across the reveal area, with pos as the right extent moved to x = 0.
        /// One icon sits at that centre point. If the extents are at x = -4 and x = 4, two icons go
        /// to x = -2 and x = 2, and three go to -4, 0 and 4. With no icons, nothing is set.
        /// </summary>
        private void InitializeIconStartPositions()
        {
            Vector3 pos = m_RightRevealExtent.position;
            pos.x = 0;

            if (m_RewardIcons.Count == 1)
            {
                m_RewardIcons[0].StartPosition = pos;
            }

            if (m_RewardIcons.Count == 2)
            {
                Vector3 iconStartPosition;
                float z = m_RightRevealExtent.position.z;

                // Midpoint between the centre and the left extent; z is forced to the right
                // extent's depth so both icons share one plane.
                iconStartPosition = pos + 0.5f * (m_LeftRevealExtent.position - pos);
                iconStartPosition.z = z;
                m_RewardIcons[0].StartPosition = iconStartPosition;

                iconStartPosition = pos + 0.5f * (m_RightRevealExtent.position - pos);
                iconStartPosition.z = z;
                m_RewardIcons[1].StartPosition = iconStartPosition;
            }

            if (m_RewardIcons.Count == 3)
            {
                m_RewardIcons[0].StartPosition = m_LeftRevealExtent.position;
                m_RewardIcons[1].StartPosition = pos;
                m_RewardIcons[2].StartPosition = m_RightRevealExtent.position;
            }
        }

        /// <summary>
        /// Sets the heading from the crate type. The subtitle is hidden first and shown again only
        /// for EVENT crates.
        /// </summary>
        private void UpdateRewardText(CrateConfig.eCrateType crateType)
        {
            m_Subtitle.gameObject.SetActive(false);

            switch (crateType)
            {
                case CrateConfig.eCrateType.BOSS:
                    m_RewardText.UpdateText(LocalizationManager.Instance.GetLocalizedString("CRATE_BOSS"));
                    break;
                case CrateConfig.eCrateType.EVENT:
                    m_RewardText.UpdateText(LocalizationManager.Instance.GetLocalizedString("CRATE_EVENT"));
                    m_Subtitle.gameObject.SetActive(true);

                    // The subtitle shows the previous event's name when there is one, and
                    // otherwise the current event's name.
                    if (EventManager.Instance.HasPreviousEvent)
                    {
                        m_Subtitle.UpdateText(EventManager.Instance.PreviousEventName);
                    }
                    else
                    {
                        m_Subtitle.UpdateText(EventManager.Instance.CurrentEventName);
                    }

                    break;
                default:
                    m_RewardText.UpdateText(LocalizationManager.Instance.GetLocalizedString("CRATE_FREE"));
                    break;
            }
        }

        /// <summary>
        /// Each press moves forward one step: REVEAL to IDLE, IDLE to OPENING, OPENING to
        /// ADD_CURRENCY, RUN_BONUS or ADD_CURRENCY to BOOST_UPGRADE, and BOOST_UPGRADE to END. Any
        /// other state, and a null state, ignore the press.
        /// </summary>
        private void Skip()
        {
            if (CurrentCrateRewardState != null)
            {
                if (CurrentCrateRewardState.StateId == eCrateRewardStateId.REVEAL_STATE)
                {
                    CurrentCrateRewardState.StopStateSequences();
                    SetCurrentState(eCrateRewardStateId.IDLE_STATE);
                }
                else if (CurrentCrateRewardState.StateId == eCrateRewardStateId.IDLE_STATE)
                {
                    CurrentCrateRewardState.StopStateSequences();
                    SetCurrentState(eCrateRewardStateId.OPENING_STATE);
                }
                else if (CurrentCrateRewardState.StateId == eCrateRewardStateId.OPENING_STATE)
                {
                    // Skipping out of the opening hides the crate, stops its animation and kills
                    // every icon's running sequence before the state changes.
                    ShowCrate(false);
                    m_CrateAnimator.Stop();
                    m_RewardIcons.ForEach(icon => icon.KillSequence());
                    CurrentCrateRewardState.StopStateSequences();
                    // The soft and hard icons are loaded with base plus bonus, so a soft reward of
                    // 50 with a bonus of 10 shows 60 during ADD_CURRENCY. The fuel icon is not
                    // given a new amount here.
                    m_SoftCurrencyIcon.RewardAmount = m_RewardInfo.SoftCurrency + m_RewardInfo.SoftCurrencyBonus;
                    m_SoftCurrencyIcon.InitializeAddCurrencySequence();
                    m_HardCurrencyIcon.RewardAmount = m_RewardInfo.HardCurrency + m_RewardInfo.HardCurrencyBonus;
                    m_HardCurrencyIcon.InitializeAddCurrencySequence();
                    SetCurrentState(eCrateRewardStateId.ADD_CURRENCY_STATE);
                }
                else if (CurrentCrateRewardState.StateId == eCrateRewardStateId.RUN_BONUS_STATE ||
                          CurrentCrateRewardState.StateId == eCrateRewardStateId.ADD_CURRENCY_STATE)
                {
                    // Same clean-up as leaving the opening, but it jumps straight to the boost
                    // upgrade step.
                    ShowCrate(false);
                    m_CrateAnimator.Stop();
                    m_RewardIcons.ForEach(icon => icon.KillSequence());
                    CurrentCrateRewardState.StopStateSequences();
                    SetCurrentState(eCrateRewardStateId.BOOST_UPGRADE_STATE);
                }
                else if (CurrentCrateRewardState.StateId == eCrateRewardStateId.BOOST_UPGRADE_STATE)
                {
                    CurrentCrateRewardState.StopStateSequences();
                    SetCurrentState(eCrateRewardStateId.END_STATE);
                }
            }
        }
        #endregion
    }
}
