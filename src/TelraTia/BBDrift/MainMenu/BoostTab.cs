/*
 * Shows one boost pickup's name, icon, level notches, particle colours and upgrade buttons, and
 * runs its upgrade flow. Init stores the level and optional view, draws the notches, tints the
 * particles and can refresh the buttons. SetUpgradeButtonState fetches the cost tuple and
 * subscribes the matching button, so that cost is the state that HasCurrencyToUpgrade and the
 * store upsell read later. A press either spends currency through the boost data manager and
 * punches the new notch, or plays an insufficient-funds sound and triggers the store flow. The
 * upgrade-done callback is stored once and cleared before it runs.
 */
using System;
using System.Collections.Generic;
using TelraTia.BBDrift.Currencies;
using TelraTia.BBDrift.Utilities.Animations;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace TelraTia.BBDrift.MainMenu
{
    public class BoostTab : MonoBehaviour
    {
        /// <summary>
        /// Local z given to the notch being punched during the upgrade tween; OnUpgradeSequenceDone
        /// sets it back to 0.
        /// </summary>
        private const float NOTCH_ANIMATING_Z_DEPTH   = -1.0f;
        private const float PUNCH_SCALE_DURATION      = 0.3f;
        private const float LOCKED_ALPHA_VALUE        = 0.5f;
        /// <summary>
        /// Punches x and y scale only, leaving z scale unchanged.
        /// </summary>
        private static readonly Vector3 PUNCH_AMOUNT  = new Vector3(3.0f, 3.0f, 0.0f);

        [Header("Type Info")]
        [SerializeField] private CarUtilities.ePickup m_Type;
        [SerializeField] private BoundedText          m_BoostName = null;

        [Header("Visuals")]
        [SerializeField] private AlriLix          m_BoostIcon    = null;
        /// <summary>
        /// Sprite names for filled notches, chosen by a notch's fraction along the row, so later
        /// notches use later entries.
        /// </summary>
        [SerializeField] private string[]             m_FullNotches  = null;
        [SerializeField] private string               m_EmptyNotch   = null;
        [SerializeField] private string               m_LockedNotch  = null;

        [Header("Particles")]
        [SerializeField] private ParticleSystem       m_Burst  = null;
        [SerializeField] private ParticleSystem       m_Trail  = null;

        /// <summary>
        /// The attribute lets values serialized under the name m_BurstColors still load into this
        /// list.
        /// </summary>
        [FormerlySerializedAs("m_BurstColors")]
        [SerializeField] private List<sParticleColor> m_ParticleColors = null;

        [Header("Timeline")]
        [SerializeField] private PlayableDirector     m_Director        = null;
        [SerializeField] private PlayableAsset        m_UnlockSequence  = null;

        [Space]
        [SerializeField] protected ActionUIButton m_InfoButton = null;

        [Header("Upgrade")]
        [SerializeField] protected TextMeshPro  m_CostText = null;
        [SerializeField] protected FTUXUIButton m_UpgradeSCButton = null;
        [SerializeField] protected GameObject   m_SoftCurrencyUpgradeVisuals = null;
        [SerializeField] protected FTUXUIButton m_UpgradeHCButton = null;
        [SerializeField] protected GameObject   m_HardCurrencyUpgradeVisuals = null;
        [SerializeField] protected PulseAlpha   m_UpgradeSCHintPulse = null;
        [SerializeField] protected PulseAlpha   m_UpgradeHCHintPulse = null;
        [SerializeField] protected GameObject   m_MaxedUpgradeVisuals = null;
        [SerializeField] protected GameObject   m_LockedUpgradeVisuals = null;

        [Header("SFX")]
        [SerializeField] protected AudioClip    m_BoostIconAppearSFX = null;
        [SerializeField] protected AudioClip    m_NotchIncrementSFX = null;
        [SerializeField] protected AudioClip    m_InsufficientFundsSFX = null;

        [Space]
        [SerializeField] private List<AlriLix>    m_Notches = new List<AlriLix>();

        private Action<CarUtilities.ePickup>          m_OnButtonDown;
        private Transform                             m_AnimatingNotch;
        private int                                   m_Level;
        /// <summary>
        /// -1 means no pending delayed call; KillSequence passes it by reference to
        /// DelayCallUtilities.SafeCancel.
        /// </summary>
        private int                                   m_DelayCallID = -1;
        /// <summary>
        /// Set by SetUpgradeButtonState and read by HasCurrencyToUpgrade and the store upsell, so
        /// it reflects the last refresh.
        /// </summary>
        private BoostConfig.sCostTuple                m_UpgradeCost;
        private Action                                m_OnUpgradeSequenceDone;
        /// <summary>
        /// When set, an upgrade refreshes the whole view instead of only this tab.
        /// </summary>
        private BoostsView                            m_BoostView;

        public CarUtilities.ePickup Type        { get { return m_Type;} }
        public AlriLix BoostIcon            { get { return m_BoostIcon; } }

		/// <summary>
		/// The type is set first because the other Init reads m_Type for the name, icon and
		/// particle colour; no view is passed, so upgrades refresh only this tab.
		/// </summary>
		public void Init(CarUtilities.ePickup type, int level, Action<CarUtilities.ePickup> onButtonDown = null, bool updateUpgradeButtons = true)
		{
			m_Type = type;
			Init(level, onButtonDown, null, updateUpgradeButtons);
		}

        public void Init(int level, Action<CarUtilities.ePickup> onButtonDown = null, BoostsView view = null, bool updateUpgradeButtons = true)
        {
            m_BoostView = view;
            m_BoostName.UpdateText(LocalizationManager.Instance.GetLocalizedString(LocalizationUtilities.BOOST_TO_NAME[m_Type]));
            m_BoostIcon.SwitchSprite(BoostsView.BOOST_TO_ICON[m_Type]);

            if (m_InfoButton != null)
            {
                // A null callback keeps any earlier stored one rather than clearing it.
                if (onButtonDown != null)
                {
                    m_OnButtonDown = onButtonDown;
                }
                // Removing before adding stops repeated Init calls from subscribing the handler
                // twice.
                m_InfoButton.ButtonFiredResponse -= OnInfoClicked;
                m_InfoButton.ButtonFiredResponse += OnInfoClicked;
            }

            m_Level = level;
            SetNotchLevel(m_Level);
            SetParticleColor();
			if (updateUpgradeButtons)
			{
				RefreshButtons();
			}
        }

		/// <summary>
		/// Draws one level lower without changing m_Level; level 1 therefore shows every notch
		/// locked.
		/// </summary>
		public void ShowPreviousState()
		{
			SetNotchLevel(m_Level - 1);
		}

        /// <summary>
        /// Notches are drawn at the previous level first, then ShowUpgradeSequence fills notch
        /// m_Level-1 and runs onDone when its punch finishes.
        /// </summary>
        public void BeginUpgradeSequence(Action onDone = null)
        {
            m_OnUpgradeSequenceDone = onDone;
            ShowPreviousState();
            ShowUnlockSequence();
        }

        /// <summary>
        /// Dropping the callback means a punch tween still running only resets the notch depth when
        /// it completes.
        /// </summary>
        public void KillSequence()
        {
            m_Director.Stop();
            DelayCallUtilities.SafeCancel(ref m_DelayCallID);
            m_OnUpgradeSequenceDone = null;
        }

        public void PlayTrail(bool play)
        {
            PlayParticle(m_Trail, play);
        }

        public void PlayBurst(bool play)
        {
            PlayParticle(m_Burst, play);
        }

		public void RefreshButtons()
		{
			SetUpgradeButtonState();
			// Level 0 counts as locked, so the icon is drawn at half alpha.
			if (m_Level == 0)
			{
				m_BoostIcon.Alpha = LOCKED_ALPHA_VALUE;
			}
			else
			{
				m_BoostIcon.Alpha = 1f;
			}
		}

        private void SetUpgradeButtonState()
        {
            m_UpgradeCost = Singleton<BoostDataManager>.Instance.GetPickupUpgradeCost(m_Type);
            // Upgradable needs a cost of at least 1 in soft or hard currency; any other cost or
            // currency takes the maxed branch below.
            bool isUpgradable = m_UpgradeCost.Cost >= 1 && (m_UpgradeCost.CurencyType == eCurrencies.HARD_CURRENCY || m_UpgradeCost.CurencyType == eCurrencies.SOFT_CURRENCY);
            bool hasCurrencyToUpgrade = HasCurrencyToUpgrade();
            bool isCurrencySoft = (m_UpgradeCost.CurencyType == eCurrencies.SOFT_CURRENCY);

            m_CostText.gameObject.SetActive(isUpgradable);
            if (isUpgradable)
            {
                // The hint pulse shows only on the button of the currency in use, and only when
                // the player can afford it.
                m_UpgradeSCHintPulse.gameObject.SetActive(hasCurrencyToUpgrade && isCurrencySoft);
                m_UpgradeSCHintPulse.IsEnabled = hasCurrencyToUpgrade && isCurrencySoft;
                m_UpgradeHCHintPulse.gameObject.SetActive(hasCurrencyToUpgrade && !isCurrencySoft);
                m_UpgradeHCHintPulse.IsEnabled = hasCurrencyToUpgrade && !isCurrencySoft;

                if (m_MaxedUpgradeVisuals != null)
                {
                    m_MaxedUpgradeVisuals.gameObject.SetActive(false);
                }
                m_HardCurrencyUpgradeVisuals.SetActive(!isCurrencySoft);
                m_SoftCurrencyUpgradeVisuals.SetActive(isCurrencySoft);
                m_CostText.text = m_UpgradeCost.Cost.ToString();
                
                m_UpgradeHCButton.SetEnabled(!isCurrencySoft);
                m_UpgradeSCButton.SetEnabled(isCurrencySoft);

                if (isCurrencySoft)
                {
                    // Only the button for the current currency is subscribed; remove-then-add
                    // keeps refreshes from stacking handlers.
                    m_UpgradeSCButton.ButtonFiredResponse -= OnUpgradeButtonPressed;
                    m_UpgradeSCButton.ButtonFiredResponse += OnUpgradeButtonPressed;
                }
                else
                {
                    m_UpgradeHCButton.ButtonFiredResponse -= OnUpgradeButtonPressed;
                    m_UpgradeHCButton.ButtonFiredResponse += OnUpgradeButtonPressed;
                }
            }
            else
            {
                // Here the upgrade buttons are hidden through their game objects rather than just
                // disabled.
                m_MaxedUpgradeVisuals.gameObject.SetActive(true);
                m_UpgradeSCButton.gameObject.SetActive(false);
                m_UpgradeHCButton.gameObject.SetActive(false);
                m_HardCurrencyUpgradeVisuals.SetActive(false);
                m_SoftCurrencyUpgradeVisuals.SetActive(false);
            }
        }

        private void OnUpgradeButtonPressed()
        {
            // Funds are checked again at press time, since they may have changed since the last
            // refresh.
            if (HasCurrencyToUpgrade())
            {
                Singleton<BoostDataManager>.Instance.UpgradePickup(m_Type, true);
                // Both buttons are turned off here; the refresh below sets them again from the new
                // cost.
                m_UpgradeSCButton.SetEnabled(false);
                m_UpgradeHCButton.SetEnabled(false);
                // The level is read back from the data manager rather than incremented locally.
                m_Level = Singleton<BoostDataManager>.Instance.BoostsStatuses[m_Type];
                SetNotchLevel(m_Level);
				if (m_BoostView != null)
				{
					m_BoostView.RefreshButtons();
				}
				else
				{
					RefreshButtons();
				}
                ShowUpgradeSequence();
            }
            else
            {
                if (m_InsufficientFundsSFX != null)
                {
                    AudioManager.Instance.PlayUISFX(m_InsufficientFundsSFX, true);
                }

                Dictionary<string, object> parameters = new Dictionary<string, object>();

                // The parameter key depends on the currency and carries the required cost to the
                // store flow.
                string triggerKey = (m_UpgradeCost.CurencyType == eCurrencies.SOFT_CURRENCY) ?
                    "UPSELL_REQUIRED_SOFT_CURRENCY_KEY" : "UPSELL_REQUIRED_HARD_CURRENCY";

                parameters.Add(triggerKey, m_UpgradeCost.Cost);
                FlowManager.Instance.TriggerAction(
                    "GO_TO_STORE", 
                    parameters, 
                    null,
                    LoadSceneMode.Additive
                );
            }
        }

        private bool HasCurrencyToUpgrade()
        {
            // Funds are cast to int before comparing; any currency other than soft or hard counts
            // as unaffordable.
            int playerFunds = 0;
            if (m_UpgradeCost.CurencyType == eCurrencies.SOFT_CURRENCY)
            {
                playerFunds = (int)PlayerFunds.GetAmount<SoftCurrency>();
            }
            else if (m_UpgradeCost.CurencyType == eCurrencies.HARD_CURRENCY)
            {
                playerFunds = (int)PlayerFunds.GetAmount<HardCurrency>();
            }
            else
            {
                return false;
            }
            return playerFunds >= m_UpgradeCost.Cost;
        }

        private void SetNotchLevel(int level)
        {
            // Level 0 draws every notch locked; otherwise notches with an index below the level
            // are full and the rest empty.
            for (int i = 0; i < m_Notches.Count; ++i)
            {
                if (level == 0)
                {
                    m_Notches[i].SwitchSprite(m_LockedNotch);
                }
                else if (level > i)
                {
                    m_Notches[i].gameObject.SetActive(true);
                    // With 10 notches and 3 full sprites, notch 4 gives 4/10*3 = 1.2, truncated to
                    // index 1.
                    int idx = (int)((((float)i) / m_Notches.Count) * m_FullNotches.Length);
                    m_Notches[i].SwitchSprite(m_FullNotches[Mathf.Clamp(idx, 0, m_FullNotches.Length - 1)]);
                }
                else
                {
                    m_Notches[i].SwitchSprite(m_EmptyNotch);
                }
            }
        }

        private void ShowUnlockSequence()
        {
            ShowUpgradeSequence();
        }

        private void ShowUpgradeSequence()
        {
            if (m_NotchIncrementSFX != null)
            {
                AudioManager.Instance.PlayUISFX(m_NotchIncrementSFX, true);
            }

            // Only levels 1 to count-1 animate; level 0 or a full row skips the tween and finishes
            // at once.
            if (0 < m_Level && m_Level < m_Notches.Count)
            {
                // Index comes from m_Level, not the notch index m_Level-1: with 5 notches, 2
                // sprites and level 3, 3/5*2 = 1.2 gives 1.
                int idx = (int)((((float)m_Level) / m_Notches.Count) * m_FullNotches.Length);
                m_Notches[m_Level - 1].SwitchSprite(m_FullNotches[Mathf.Clamp(idx, 0, m_FullNotches.Length - 1)]);

                m_AnimatingNotch = m_Notches[m_Level - 1].transform;
                Vector3 pos = m_AnimatingNotch.localPosition;
                pos.z = NOTCH_ANIMATING_Z_DEPTH;
                m_AnimatingNotch.localPosition = pos;
                // Punch with vibrato 1 and elasticity 0 over 0.3 s; its completion calls
                // OnUpgradeSequenceDone.
                var tween = m_Notches[m_Level - 1].transform.DOPunchScale(PUNCH_AMOUNT, PUNCH_SCALE_DURATION, 1, 0f);
                tween.onComplete = OnUpgradeSequenceDone;
            }
            else
            {
                OnUpgradeSequenceDone();
            }
        }

        private void OnUpgradeSequenceDone()
        {
            if (m_OnUpgradeSequenceDone != null)
            {
                // Cleared before invoking, so a callback that starts a new sequence keeps its own
                // callback and this one cannot run twice.
                Action onDone = m_OnUpgradeSequenceDone;
                m_OnUpgradeSequenceDone = null;
                onDone();
            }

            // Restores the punched notch's z depth after the callback.
            if (m_AnimatingNotch != null)
            {
                Vector3 pos = m_AnimatingNotch.localPosition;
                pos.z = 0.0f;
                m_AnimatingNotch.localPosition = pos;
            }
        }

        private void PlayParticle(ParticleSystem particle, bool play)
        {
            if (particle != null)
            {
                if (play)
                {
                    particle.Play();
                }
                else
                {
                    particle.Stop();
                }
            }
        }

        private void SetParticleColor()
        {
            // Find on a list of structs returns the default entry when none matches, whose colour
            // is all zero.
            var color = m_ParticleColors.Find( (pc) => pc.Boost == m_Type );
            // MainModule is a struct wrapper; setting startColor on the copy still updates the
            // particle system.
            ParticleSystem.MainModule main;
            if (m_Burst != null)
            {
                main = m_Burst.main;
                main.startColor = color.Color;
            }
            if (m_Trail != null)
            {
                main = m_Trail.main;
                main.startColor = color.Color;
            }
        }

        private void OnInfoClicked()
        {
            // The info button does nothing unless Init was given a callback.
            if (m_OnButtonDown != null)
            {
                m_OnButtonDown(m_Type);
            }
        }

        /// <summary>
        /// Maps a pickup type to the start colour used for both burst and trail particles.
        /// </summary>
        [Serializable]
        public struct sParticleColor
        {
            public CarUtilities.ePickup Boost;
            public Color Color;
        }
    }
}
