using System;
using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift.Common
{
    /// <summary>
    /// A dictionary that Unity can serialize: its pairs are stored as parallel key and value lists.
    /// </summary>
    [Serializable]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, ISerializationCallbackReceiver
    {
        [SerializeField] private List<TKey> m_Keys = new List<TKey>();
        [SerializeField] private List<TValue> m_Values = new List<TValue>();

        public void OnBeforeSerialize()
        {
            m_Keys.Clear();
            m_Values.Clear();

            foreach (KeyValuePair<TKey, TValue> pair in this)
            {
                m_Keys.Add(pair.Key);
                m_Values.Add(pair.Value);
            }
        }

        public void OnAfterDeserialize()
        {
            Clear();

            for (int i = 0; i < Mathf.Min(m_Keys.Count, m_Values.Count); i++)
            {
                this[m_Keys[i]] = m_Values[i];
            }
        }
    }
}
