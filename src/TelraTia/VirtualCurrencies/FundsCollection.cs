using System;
using System.Collections.Generic;

namespace TelraTia.VirtualCurrencies
{
    /// <summary>
    /// Amounts in several currencies, such as the content of a product.
    /// </summary>
    public class FundsCollection
    {
        private readonly Dictionary<Type, int> m_Amounts;

        public FundsCollection(Dictionary<Type, int> amounts)
        {
            m_Amounts = amounts;
        }

        /// <summary>
        /// The amount in currency T; 0 when the collection holds none.
        /// </summary>
        public int GetAmount<T>() where T : ICurrency
        {
            int amount;
            m_Amounts.TryGetValue(typeof(T), out amount);
            return amount;
        }
    }
}
