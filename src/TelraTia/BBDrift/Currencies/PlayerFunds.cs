using System;
using System.Collections.Generic;
using TelraTia.VirtualCurrencies;
using TelraTia.VirtualCurrencies.Configurations;
using UnityEngine;

namespace TelraTia.BBDrift.Currencies
{
    /// <summary>
    /// The player's wallet: gives and spends currencies, keeps the amounts in the save, tells listeners of
    /// each change and values store products.
    /// </summary>
    public static class PlayerFunds
    {
        #region Constants

        private const string DEBUG_TAG = "PlayerFunds";
        private const string SAVE_KEY_FORMAT = "PlayerFunds_{0}";

        private static readonly Type[] CURRENCIES = { typeof(SoftCurrency), typeof(HardCurrency), typeof(Fuel) };

        #endregion

        #region Nested Types

        /// <summary>
        /// The funds of one currency, as they stand after a change.
        /// </summary>
        private class Funds : IFunds
        {
            private readonly int m_Amount;

            public Funds(int amount)
            {
                m_Amount = amount;
            }

            public int GetAmount()
            {
                return m_Amount;
            }
        }

        #endregion

        #region Fields

        private static readonly Dictionary<Type, Action<IFunds>> m_ValueChanged = new Dictionary<Type, Action<IFunds>>();

        private static ProductValuationConfiguration m_ProductValuation;

        #endregion

        #region Public Methods

        public static int GetAmount<T>() where T : ICurrency
        {
            return GetAmount(typeof(T));
        }

        public static int GetAmount(Type currencyType)
        {
            return SaveManager.Instance.Load<int>(GetSaveKey(currencyType), 0);
        }

        public static void GiveCurrency<T>(string location, int amount) where T : ICurrency
        {
            Debudge.LogFormat(DEBUG_TAG, "{0} {1} given at {2}.", amount, typeof(T).Name, location);
            SetAmount(typeof(T), GetAmount(typeof(T)) + amount);
        }

        public static void SpendCurrency<T>(string location, int amount, int qty = 1) where T : ICurrency
        {
            SpendCurrency(typeof(T), location, amount, qty);
        }

        /// <summary>
        /// Spends qty times the amount; refused, and nothing spent, when the wallet holds less.
        /// </summary>
        public static void SpendCurrency(Type currencyType, string location, int amount, int qty)
        {
            int cost = amount * qty;
            int available = GetAmount(currencyType);

            if (cost > available)
            {
                Debudge.LogWarningFormat(DEBUG_TAG, "Cannot spend {0} {1} at {2}: only {3} held.", cost, currencyType.Name, location, available);
                return;
            }

            Debudge.LogFormat(DEBUG_TAG, "{0} {1} spent at {2}.", cost, currencyType.Name, location);
            SetAmount(currencyType, available - cost);
        }

        /// <summary>
        /// The currencies a store product holds, from the product valuation configuration.
        /// </summary>
        public static FundsCollection Appraise(string productId)
        {
            if (m_ProductValuation == null)
            {
                m_ProductValuation = ScriptableObject.CreateInstance<ProductValuationConfiguration>();
                m_ProductValuation.Load();
            }

            var amounts = new Dictionary<Type, int>();
            for (int i = 0; i < CURRENCIES.Length; i++)
            {
                amounts[CURRENCIES[i]] = m_ProductValuation.GetValue(CURRENCIES[i], productId);
            }

            return new FundsCollection(amounts);
        }

        public static void AddValueChanged<T>(Action<IFunds> callback) where T : ICurrency
        {
            Action<IFunds> callbacks;
            m_ValueChanged.TryGetValue(typeof(T), out callbacks);
            m_ValueChanged[typeof(T)] = callbacks + callback;
        }

        public static void RemoveValueChanged<T>(Action<IFunds> callback) where T : ICurrency
        {
            Action<IFunds> callbacks;
            if (m_ValueChanged.TryGetValue(typeof(T), out callbacks))
            {
                m_ValueChanged[typeof(T)] = callbacks - callback;
            }
        }

        #endregion

        #region Private Methods

        private static string GetSaveKey(Type currencyType)
        {
            return string.Format(SAVE_KEY_FORMAT, currencyType.Name);
        }

        private static void SetAmount(Type currencyType, int amount)
        {
            SaveManager.Instance.Save(GetSaveKey(currencyType), amount);

            Action<IFunds> callbacks;
            if (m_ValueChanged.TryGetValue(currencyType, out callbacks) && callbacks != null)
            {
                callbacks(new Funds(amount));
            }
        }

        #endregion
    }
}
