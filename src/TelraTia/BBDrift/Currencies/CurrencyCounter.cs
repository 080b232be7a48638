using System;
using System.Collections.Generic;
using TelraTia.VirtualCurrencies;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TelraTia.BBDrift.Currencies
{
    /// <summary>
    /// A nav-bar counter of one of the player's currencies, with its "+" buy button. While AnimateCounter is on it
    /// follows the wallet, counting the shown amount up or down to each new amount; while it is off, the wallet's
    /// changes are left to the code that drives the counter (ForceAmount, AnimateTo). A change can fly in, as "+N" or
    /// "-N", from AnimationPosition. The buy button runs the callback registered on it, else opens the store at the
    /// counter's section.
    /// </summary>
    public abstract class CurrencyCounter<T> : MonoBehaviour where T : ICurrency
    {
        #region Constants

        private const string GO_TO_STORE_ACTION = "GO_TO_STORE";
        private const string SCROLL_TO_SECTION_KEY = "SCROLL_TO_SECTION";
        private const string DELTA_FORMAT = "{0:+#,0;-#,0}";

        #endregion

        #region Variables

        [SerializeField]
        private TextMeshPro m_AmountText;

        [SerializeField]
        private TextMeshPro m_DeltaText;

        [SerializeField]
        private UIButton m_BuyButton;

        [SerializeField]
        private float m_CountDuration = 1f;

        private int m_ShownAmount;
        private int m_StartAmount;
        private int m_TargetAmount;
        private float m_CountTime = -1f;
        private bool m_SkipNextRefresh;
        private Action m_BuyCallback;

        #endregion

        #region Properties

        /// <summary>
        /// Whether the counter follows the wallet's changes, counting to each new amount.
        /// </summary>
        public bool AnimateCounter { get; set; } = true;

        /// <summary>
        /// Whether the wallet's changes fly in from AnimationPosition.
        /// </summary>
        public bool AnimateSpending { private get; set; }

        /// <summary>
        /// Where a change flies in from.
        /// </summary>
        public Vector3 AnimationPosition { private get; set; }

        /// <summary>
        /// The store section that sells the currency.
        /// </summary>
        protected abstract string StoreSection { get; }

        #endregion

        #region Unity Methods

        private void Awake()
        {
            m_DeltaText.gameObject.SetActive(false);
            ForceAmount(PlayerFunds.GetAmount<T>());

            PlayerFunds.AddValueChanged<T>(OnFundsChanged);
            m_BuyButton.ButtonFiredResponse += OnBuyButtonFired;
        }

        private void OnDestroy()
        {
            PlayerFunds.RemoveValueChanged<T>(OnFundsChanged);
            m_BuyButton.ButtonFiredResponse -= OnBuyButtonFired;
        }

        private void Update()
        {
            if (m_CountTime < 0f)
            {
                return;
            }

            m_CountTime += Time.unscaledDeltaTime;
            float ratio = m_CountDuration > 0f ? Mathf.Clamp01(m_CountTime / m_CountDuration) : 1f;

            SetShownAmount(Mathf.RoundToInt(Mathf.Lerp(m_StartAmount, m_TargetAmount, ratio)));
            m_DeltaText.transform.position = Vector3.Lerp(AnimationPosition, transform.position, ratio);

            if (ratio >= 1f)
            {
                m_CountTime = -1f;
                m_DeltaText.gameObject.SetActive(false);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Shows the amount at once.
        /// </summary>
        public void ForceAmount(int amount)
        {
            m_CountTime = -1f;
            m_TargetAmount = amount;
            m_DeltaText.gameObject.SetActive(false);
            SetShownAmount(amount);
        }

        /// <summary>
        /// Adds the amount (negative to take it off) to the amount the counter is going to: it flies in from
        /// AnimationPosition if asked, and is counted up or down or shown at once.
        /// </summary>
        public void AnimateTo(int amount, bool fromAnimationPosition, bool countAmount)
        {
            ChangeTo(m_TargetAmount + amount, fromAnimationPosition, countAmount);
        }

        /// <summary>
        /// Brings the counter to the given funds, or to the wallet's; counted while AnimateCounter is on.
        /// </summary>
        public void RefreshCounter(IFunds funds = null)
        {
            if (m_SkipNextRefresh)
            {
                m_SkipNextRefresh = false;
                return;
            }

            ChangeTo(funds != null ? funds.GetAmount() : PlayerFunds.GetAmount<T>(), AnimateSpending, AnimateCounter);
        }

        /// <summary>
        /// The next refresh leaves the counter as it is.
        /// </summary>
        public void DisableNextCounterRefresh()
        {
            m_SkipNextRefresh = true;
        }

        public void SetBuyButtonActive(bool active)
        {
            m_BuyButton.gameObject.SetActive(active);
        }

        /// <summary>
        /// The buy button runs this callback instead of opening the store.
        /// </summary>
        public void RegisterToBuyButtonCallback(Action callback)
        {
            m_BuyCallback = callback;
        }

        public void ClearBuyButtonCallback()
        {
            m_BuyCallback = null;
        }

        #endregion

        #region Private Methods

        private void OnFundsChanged(IFunds funds)
        {
            if (AnimateCounter)
            {
                RefreshCounter(funds);
            }
        }

        private void ChangeTo(int amount, bool fromAnimationPosition, bool countAmount)
        {
            int change = amount - m_ShownAmount;
            m_TargetAmount = amount;
            m_StartAmount = countAmount ? m_ShownAmount : amount;
            m_CountTime = 0f;

            m_DeltaText.gameObject.SetActive(fromAnimationPosition);
            m_DeltaText.text = string.Format(DELTA_FORMAT, change);
            m_DeltaText.transform.position = AnimationPosition;

            SetShownAmount(m_StartAmount);
        }

        private void SetShownAmount(int amount)
        {
            m_ShownAmount = amount;
            m_AmountText.text = amount.FormatAmount();
        }

        private void OnBuyButtonFired()
        {
            if (m_BuyCallback != null)
            {
                m_BuyCallback();
            }
            else
            {
                Dictionary<string, object> parameters = new Dictionary<string, object> { { SCROLL_TO_SECTION_KEY, StoreSection } };
                FlowManager.Instance.TriggerAction(GO_TO_STORE_ACTION, parameters, null, LoadSceneMode.Additive);
            }
        }

        #endregion
    }
}
