namespace TelraTia.JsonUtilities
{
    using System.Collections;
    using System.Collections.Generic;

    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    using UnityEngine;

    /// <summary>
    /// A parsed JSON document: objects are <see cref="Hashtable"/>s, arrays <see cref="ArrayList"/>s and every
    /// number a <see cref="double"/>.
    /// </summary>
    public class JSONFile : ScriptableObject
    {
        #region Member Data

        private Hashtable m_Values = new Hashtable();

        #endregion

        /// <summary>
        /// The document's top-level object.
        /// </summary>
        public Hashtable Values
        {
            get { return m_Values; }
        }

        /// <summary>
        /// Replaces the values with the JSON object in <paramref name="json"/>.
        /// </summary>
        public void FromJson(string json)
        {
            JsonTextReader reader = new JsonTextReader(new System.IO.StringReader(json));
            reader.DateParseHandling = DateParseHandling.None;
            reader.FloatParseHandling = FloatParseHandling.Double;

            m_Values = (Hashtable)ToValue(JToken.ReadFrom(reader));
        }

        public string ToJson()
        {
            return ToJson(false);
        }

        public string ToJson(bool pretty)
        {
            return m_Values.toJson(pretty);
        }

        /// <summary>
        /// A deep copy of the document.
        /// </summary>
        public JSONFile Clone()
        {
            JSONFile clone = CreateInstance<JSONFile>();
            clone.m_Values = (Hashtable)Copy(m_Values);

            return clone;
        }

        public object GetObjectValue(string key, object def = null)
        {
            return m_Values.ContainsKey(key) ? m_Values[key] : def;
        }

        public IEnumerable<string> GetAllKeys()
        {
            foreach (object key in m_Values.Keys)
            {
                yield return (string)key;
            }
        }

        public bool ContainsKey(string key)
        {
            return m_Values.ContainsKey(key);
        }

        public float GetFloatValue(string key, float def)
        {
            return m_Values.GetValue(key, def);
        }

        public int GetIntValue(string key, int def)
        {
            return m_Values.GetValue(key, def);
        }

        #region Private Methods

        private static object ToValue(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    Hashtable table = new Hashtable();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        table[property.Name] = ToValue(property.Value);
                    }
                    return table;

                case JTokenType.Array:
                    ArrayList list = new ArrayList();
                    foreach (JToken item in (JArray)token)
                    {
                        list.Add(ToValue(item));
                    }
                    return list;

                case JTokenType.Integer:
                case JTokenType.Float:
                    return token.ToObject<double>();

                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;

                default:
                    return ((JValue)token).Value;
            }
        }

        private static object Copy(object value)
        {
            Hashtable table = value as Hashtable;
            if (table != null)
            {
                Hashtable copy = new Hashtable();
                foreach (DictionaryEntry entry in table)
                {
                    copy[entry.Key] = Copy(entry.Value);
                }
                return copy;
            }

            ArrayList list = value as ArrayList;
            if (list != null)
            {
                ArrayList copy = new ArrayList(list.Count);
                foreach (object item in list)
                {
                    copy.Add(Copy(item));
                }
                return copy;
            }

            return value;
        }

        #endregion
    }
}
