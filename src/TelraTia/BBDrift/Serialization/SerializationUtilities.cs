/*
 * Extension helpers that read typed collections out of a Hashtable by key. Each passes the
 * caller's default, rewrapped as an ArrayList or Hashtable, to GetValue. It then converts every
 * element from its string form, so defaults go through the same conversion as parsed data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace TelraTia.BBDrift.Serialization
{
    public static class SerializationUtilities
    {
        private const string VECTOR2_LIST_PARSE_ERROR = "Could not parse {0} from json. Returning default list.";

        public static List<T> ParseList<T>(this Hashtable hash, string listKey, List<T> defaultList)
        {
            List<T> list = new List<T>();

            ArrayList aList = hash.GetValue<ArrayList>(listKey, new ArrayList(defaultList));

            for (int i = 0; i < aList.Count; i++)
            {
                // Conversion goes through the element's text. An entry that Convert.ChangeType
                // cannot turn into T throws, and one bad entry aborts the whole list.
                list.Add((T)Convert.ChangeType(aList[i].ToString(), typeof(T)));
            }

            return list;
        }

        public static List<T> ParseEnumList<T>(Hashtable hash, string listKey, List<T> defaultList)
        {
            List<T> list = new List<T>();

            ArrayList aList = hash.GetValue<ArrayList>(listKey, new ArrayList(defaultList));

            for (int i = 0; i < aList.Count; i++)
            {
                // Enum.Parse accepts either a member name or a numeric string; any other text
                // throws.
                list.Add((T)Enum.Parse(typeof(T), aList[i].ToString()));
            }

            return list;
        }

        public static Dictionary<T, U> ParseDictionary<T, U>(this Hashtable hash, string dictKey, Dictionary<T, U> defaultDicitonary, Func<object, T> tConvert, Func<object, U> uConvert)
        {
            Dictionary<T, U> dictionary = new Dictionary<T, U>();

            Hashtable table = hash.GetValue<Hashtable>(dictKey, new Hashtable(defaultDicitonary));

            foreach (object key in table.Keys)
            {
                // The indexer is used, so keys that convert to the same T overwrite each other
                // instead of throwing.
                dictionary[tConvert(key)] = uConvert(table[key]);
            }

            return dictionary;
        }

        public static List<Vector2> ParseVector2List(this Hashtable hash, string listKey, List<Vector2> defaultList)
        {
            List<Vector2> vector2s = new List<Vector2>();

            ArrayList aList = hash.GetValue<ArrayList>(listKey, null);

            if (aList != null)
            {
                for (int i = 0; i < aList.Count; i++)
                {
                    ArrayList values = aList[i] as ArrayList;

                    // Entries that are not two-element lists are skipped without using a default.
                    if (values != null && values.Count == 2)
                    {
                        float x = default(float);

                        if (!float.TryParse(values[0].ToString(), out x))
                        {
                            // The fallback indexes defaultList by the source position, so
                            // defaultList must be at least that long wherever a coordinate fails
                            // to parse.
                            x = defaultList[i].x;
                        }

                        float y = default(float);

                        if (!float.TryParse(values[1].ToString(), out y))
                        {
                            y = defaultList[i].y;
                        }

                        vector2s.Add(new Vector2(x, y));
                    }
                }
            }

            // The defaults replace the result only when nothing parsed. For example, [[1,2],[3]]
            // yields just (1,2).
            if (vector2s.Count == 0)
            {
                Debudge.Log(string.Format(VECTOR2_LIST_PARSE_ERROR, listKey));

                vector2s.AddRange(defaultList);
            }

            return vector2s;
        }

        /// <summary>
        /// These converters suit ParseDictionary's tConvert and uConvert parameters.
        /// </summary>
        public static string ConvertToString(object arg)
        {
            return arg.ToString();
        }

        public static int ConvertToInt(object arg)
        {
            // int.Parse rejects fractional text such as "7.5", so such a value throws here.
            return int.Parse(arg.ToString());
        }

        public static float ConvertToFloat(object arg)
        {
            return float.Parse(arg.ToString());
        }
    }
}
