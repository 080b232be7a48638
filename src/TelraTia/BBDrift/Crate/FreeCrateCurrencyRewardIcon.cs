using System;
using DG.Tweening;
using TelraTia.BBDrift.Currencies;
using TMPro;
using UnityEngine;

namespace TelraTia.BBDrift.Crate
{
    /// <summary>
    /// The icon of one currency of a crate's reward: it pops in at its start position, then counts its amount up
    /// (the run's bonus on top), and shows the whole amount when it is added to the wallet. The listeners of a
    /// sequence are told once, when it ends (<see cref="ActiveSequenceDone"/>), and dropped.
    /// </summary>
    public class FreeCrateCurrencyRewardIcon : MonoBehaviour
    {
        #region Inspector
        [SerializeField] private TextMeshPro m_AmountText = null;
        [SerializeField] private float m_RevealTime = 0.3f;
        [SerializeField] private float m_CountTime = 1f;
        #endregion

        #region Private Vars
        private int m_RewardAmount;
        private int m_BonusAmount;
        private Vector3 m_StartPosition;
        private Vector3 m_Scale = Vector3.one;
        private bool m_IsIncrementing;
        private Tween m_Sequence;
        #endregion

        #region Properties
        public int RewardAmount { set { m_RewardAmount = value; } }
        public int BonusAmount { set { m_BonusAmount = value; } }
        public Vector3 StartPosition { set { m_StartPosition = value; } }

        /// <summary>
        /// Whether the shown amount is counting up.
        /// </summary>
        public bool IsIncrementing { get { return m_IsIncrementing; } }

        public event Action<FreeCrateCurrencyRewardIcon> ActiveSequenceDone;
        #endregion

        #region Unity Methods
        private void Awake()
        {
            m_Scale = transform.localScale;
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Stops the running sequence where it is; its listeners are dropped.
        /// </summary>
        public void KillSequence()
        {
            if (m_Sequence != null)
            {
                m_Sequence.Kill();
                m_Sequence = null;
            }

            m_IsIncrementing = false;
            ActiveSequenceDone = null;
        }

        /// <summary>
        /// Shows the icon, shrunk to nothing at its start position, with no amount yet.
        /// </summary>
        public void InitializeRevealSequence()
        {
            KillSequence();
            gameObject.SetActive(true);
            transform.position = m_StartPosition;
            transform.localScale = Vector3.zero;
            ShowAmount(0);
        }

        /// <summary>
        /// Pops the icon to its size after the delay.
        /// </summary>
        public void BeginRevealSequence(float delay)
        {
            m_Sequence = transform.DOScale(m_Scale, m_RevealTime).SetEase(Ease.OutBack).SetDelay(delay).OnComplete(OnSequenceDone);
        }

        public void InitializeShowRewardAmountSequence()
        {
            KillSequence();
            ShowAmount(0);
        }

        /// <summary>
        /// Counts the reward's amount up after the delay, then the bonus on top of it.
        /// </summary>
        public void BeginShowRewardAmount(float delay)
        {
            Sequence sequence = DOTween.Sequence();
            sequence.Append(DOTween.To(CountTo, 0, m_RewardAmount, m_CountTime));

            if (m_BonusAmount > 0)
            {
                sequence.Append(DOTween.To(CountTo, m_RewardAmount, m_RewardAmount + m_BonusAmount, m_CountTime));
            }

            m_Sequence = sequence.SetDelay(delay).OnComplete(OnCountDone);
        }

        /// <summary>
        /// Shows the whole amount that goes to the wallet.
        /// </summary>
        public void InitializeAddCurrencySequence()
        {
            KillSequence();
            ShowAmount(m_RewardAmount);
        }
        #endregion

        #region Private Methods
        private void CountTo(float amount)
        {
            m_IsIncrementing = true;
            ShowAmount(Mathf.RoundToInt(amount));
        }

        private void ShowAmount(int amount)
        {
            m_AmountText.text = amount.FormatAmount();
        }

        private void OnCountDone()
        {
            m_IsIncrementing = false;
            OnSequenceDone();
        }

        private void OnSequenceDone()
        {
            m_Sequence = null;

            Action<FreeCrateCurrencyRewardIcon> sequenceDone = ActiveSequenceDone;
            ActiveSequenceDone = null;

            if (sequenceDone != null)
            {
                sequenceDone(this);
            }
        }
        #endregion
    }
}
