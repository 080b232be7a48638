using System;
using System.Collections.Generic;
using TelraTia.VirtualCurrencies;
using TMPro;
using UnityEngine;

namespace TelraTia.BBDrift.Currencies
{
    /// <summary>
    /// The run's currency counter: gives what the player collects to the wallet, counts what the run collected and
    /// shows it on the run's HUD.
    /// </summary>
    public class CurrencyUpdater : MonoBehaviour
    {
        private const string IN_GAME_LOCATION = "InGame";

        [SerializeField]
        private TextMeshPro m_SoftCurrencyText;

        [SerializeField]
        private TextMeshPro m_HardCurrencyText;

        private readonly Dictionary<Type, int> m_CollectedAmounts = new Dictionary<Type, int>();

        /// <summary>
        /// The amount of the currency collected in this run.
        /// </summary>
        public int GetAmount<T>() where T : ICurrency
        {
            int amount;
            return m_CollectedAmounts.TryGetValue(typeof(T), out amount) ? amount : 0;
        }

        /// <summary>
        /// Gives the amount to the player's wallet and adds it to the run's count.
        /// </summary>
        public void GiveCurrency<T>(object source, int amount) where T : ICurrency
        {
            PlayerFunds.GiveCurrency<T>(source != null ? source.ToString() : IN_GAME_LOCATION, amount);

            m_CollectedAmounts[typeof(T)] = GetAmount<T>() + amount;

            UpdateText(typeof(T));
        }

        private void UpdateText(Type currencyType)
        {
            TextMeshPro text = currencyType == typeof(SoftCurrency) ? m_SoftCurrencyText
                : currencyType == typeof(HardCurrency) ? m_HardCurrencyText
                : null;

            if (text != null)
            {
                int amount;
                m_CollectedAmounts.TryGetValue(currencyType, out amount);
                text.text = amount.FormatAmount();
            }
        }
    }
}
