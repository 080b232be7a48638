using System;
using System.Collections.Generic;
using TelraTia.VirtualCurrencies;
using TMPro;
using UnityEngine;

namespace TelraTia.BBDrift.Currencies
{
    /// <summary>
    /// A currency display whose amount is set by code (a reward about to be given, not the wallet).
    /// </summary>
    public class ManualCurrencyUpdater : MonoBehaviour
    {
        [SerializeField]
        private TextMeshPro m_AmountText;

        private readonly Dictionary<Type, int> m_Amounts = new Dictionary<Type, int>();

        public void SetAmount<T>(int amount) where T : ICurrency
        {
            m_Amounts[typeof(T)] = amount;

            if (m_AmountText != null)
            {
                m_AmountText.text = amount.FormatAmount();
            }
        }

        public int GetAmount<T>() where T : ICurrency
        {
            int amount;
            return m_Amounts.TryGetValue(typeof(T), out amount) ? amount : 0;
        }
    }
}
