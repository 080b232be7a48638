/*
 * Holds per-entity values in five serializable dictionaries, one for each value type, keyed by
 * string, next to an ID, an attribute ID and a transform snapshot. Add and the indexer choose the
 * dictionary by the value's runtime type, and GetEntry reads from them in a fixed order. Numbered
 * keys built from a format string can be read as a cached list and removed again as a group.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace TelraTia.BBDrift.Common
{
	[Serializable]
	public class GameEntityData
	{
		public string m_ID;
		public string m_AttributeID;
		public TransformData transform;

		public SDictionaryInt m_IntData = new SDictionaryInt();
		public SDictionaryBool m_BoolData = new SDictionaryBool();
		public SDictionaryVector3 m_Vector3Data = new SDictionaryVector3();
		public SDictionaryFloat m_FloatData = new SDictionaryFloat();
		public SDictionaryString m_StringData = new SDictionaryString();

		public int m_HashCode;

		/// <summary>
		/// Cache of lists built by GetIterativeList, keyed by format string. It is not serialized
		/// and is cleared only by ClearIterativeList.
		/// </summary>
		private Dictionary<string, System.Collections.Generic.List<object>> m_IterativeLists = new Dictionary<string, System.Collections.Generic.List<object>>();

		private float? m_LocalMin;

		public GameEntityData() { }

		public override string ToString()
		{
			return m_ID;
		}
		/// <summary>
		/// A key that already exists is overwritten in the matching dictionary. Values of any other
		/// type, such as double or long, are silently dropped.
		/// </summary>
		public void Add(string key, object data)
		{
			if (data is string)
			{
				if (m_StringData.ContainsKey(key))
				{
					m_StringData[key] = (string)data;
				}
				else
				{
					m_StringData.Add(key, (string)data);
				}
				return;
			}
			if (data is bool)
			{
				if (m_BoolData.ContainsKey(key))
				{
					m_BoolData[key] = (bool)data;
				}
				else
				{
					m_BoolData.Add(key, (bool)data);
				}
				return;
			}
			if (data is float)
			{
				if (m_FloatData.ContainsKey(key))
				{
					m_FloatData[key] = (float)data;
				}
				else
				{
					m_FloatData.Add(key, (float)data);
				}
				return;
			}
			if (data is int)
			{
				if (m_IntData.ContainsKey(key))
				{
					m_IntData[key] = (int)data;
                }
                else
                {
					m_IntData.Add(key, (int)data);
				}
				return;
			}
			if (data is Vector3)
			{
				if (m_Vector3Data.ContainsKey(key))
				{
					m_Vector3Data[key] = (Vector3)data;
				}
				else
				{
					m_Vector3Data.Add(key, (Vector3)data);
				}
			}
		}

		/// <summary>
		/// Removes the key from the first dictionary that has it, checking string, int, float,
		/// bool, then Vector3. If the same key is in two dictionaries, only the first copy is
		/// removed. A key that is missing everywhere is logged as an error.
		/// </summary>
		public void Remove(string key)
		{
			if (m_StringData.ContainsKey(key))
			{
				m_StringData.Remove(key);
			}
			else if (m_IntData.ContainsKey(key))
			{
				m_IntData.Remove(key);
			}
			else if (m_FloatData.ContainsKey(key))
			{
				m_FloatData.Remove(key);
			}
			else if (m_BoolData.ContainsKey(key))
			{
				m_BoolData.Remove(key);
			}
			else if (m_Vector3Data.ContainsKey(key))
			{
				m_Vector3Data.Remove(key);
			}
			else
			{
				Debudge.LogErrorFormat("GAME_ENTITY", "Key {0} not found.", key);
			}
		}

		/// <summary>
		/// With no type, the first match wins in the order string, int, float, bool, Vector3. A
		/// miss logs a warning and returns null, so callers treat null as absent.
		/// </summary>
		public object GetEntry(string key, Type t = null)
		{
			string strValue = string.Empty;
			int intValue = 0;
			float floatValue = 0f;
			bool boolValue = false;
			Vector3 vector3Value = Vector3.zero;

			if (t == null ||
				t == typeof(string))
			{

				if (m_StringData.TryGetValue(key, out strValue))
				{
					return strValue;
				}
			}
			if (t == null ||
				t == typeof(int))
			{

				if (m_IntData.TryGetValue(key, out intValue))
				{
					return intValue;
				}
			}
			if (t == null ||
				t == typeof(float))
			{

				if (m_FloatData.TryGetValue(key, out floatValue))
				{
					return floatValue;
				}
			}
			if (t == null ||
				t == typeof(bool))
			{

				if (m_BoolData.TryGetValue(key, out boolValue))
				{
					return boolValue;
				}
			}
			if (t == null ||
				t == typeof(Vector3))
			{

				if (m_Vector3Data.TryGetValue(key, out vector3Value))
				{
					return vector3Value;
				}
			}
			Debudge.LogWarningFormat("GAME_ENTITY", "Key {0} not found.", key);
			return null;
		}

		public object this[string key]
		{
			get
			{
				return GetEntry(key);
			}
			set
			{
				Add(key, value);
			}
		}

		/// <summary>
		/// The format's {0} is replaced by the index. For example, "ITEM_{0}" with 3 gives ITEM_0,
		/// ITEM_1 and ITEM_2.
		/// </summary>
		public static string[] GetIterativeKeys(string keyFormat, int numKeys)
		{
			string[] keys = new string[numKeys];
			for (int i = 0; i < numKeys; ++i)
			{
				keys[i] = string.Format(keyFormat, i);
			}
			return keys;
		}

		/// <summary>
		/// Uses the given keys first, then formatted keys past their end, and stops at the first
		/// missing entry, so a gap ends the list. The first result for a format is cached and later
		/// calls ignore their keys and type arguments. The lookup that ends the list also logs a
		/// warning.
		/// </summary>
		public System.Collections.Generic.List<object> GetIterativeList(string[] keys, string keyFormat, Type t)
		{
			if (m_IterativeLists.ContainsKey(keyFormat))
			{
				return m_IterativeLists[keyFormat];
			}
			System.Collections.Generic.List<object> iterativeList = new System.Collections.Generic.List<object>();

			int numKeys = keys.Length;
			int i = 0;
			string key = string.Empty;
			while (true)
			{
				if (i < numKeys)
				{
					key = keys[i];
				}
				else
				{
					key = string.Format(keyFormat, i);
				}

				object result = GetEntry(key, t);
				if (result != null)
				{
					iterativeList.Add(result);
				}
				else
				{
					break;
				}
				++i;
			}

			m_IterativeLists[keyFormat] = iterativeList;
			return iterativeList;
		}

		public void ClearIterativeList(string keyFormat)
		{
			if (m_IterativeLists.ContainsKey(keyFormat))
			{
				m_IterativeLists[keyFormat].Clear();
				m_IterativeLists.Remove(keyFormat);
			}
			// Removes the numbered keys from 0 upward and stops at the first gap, so entries after
			// a gap stay.
			int i = 0;
			while (true)
			{
				object result = this[string.Format(keyFormat, i)];
				if (result != null)
				{
					this.Remove(string.Format(keyFormat, i));
				}
				else
				{
					break;
				}
				++i;
			}
		}

		/// <summary>
		/// LOCAL_Y_MIN is read from the float data once and cached; later changes to that entry are
		/// not seen.
		/// </summary>
		public float LocalMin()
		{
			if (m_LocalMin == null)
			{
				m_LocalMin = (float)m_FloatData["LOCAL_Y_MIN"];
			}
			return (float)m_LocalMin;
		}
	}

    [Serializable]
    public class SDictionaryInt : SerializableDictionary<string, int> { }

    [Serializable]
    public class SDictionaryBool : SerializableDictionary<string, bool> { }

    [Serializable]
    public class SDictionaryFloat : SerializableDictionary<string, float> { }

    [Serializable]
    public class SDictionaryVector3 : SerializableDictionary<string, Vector3> { }

	[Serializable]
	public class SDictionaryString : SerializableDictionary<string, string> { }

	[Serializable]
	public struct TransformData
	{
		public Vector3 localPosition;
		public Vector3 localEulerAngles;
		public Vector3 localScale;

		public TransformData(Transform t)
		{
			localPosition = t.localPosition;
			localEulerAngles = t.localEulerAngles;
			localScale = t.localScale;
		}

		public static implicit operator TransformData(Transform value)
		{
			return new TransformData(value);
		}

		/// <summary>
		/// Scale and rotation are set before position, all in local space.
		/// </summary>
		public void SetTransform(Transform t)
		{
			t.localScale = localScale;
			t.localEulerAngles = localEulerAngles;
			t.localPosition = localPosition;
		}
	}
}
