using System;
using System.Collections;

namespace TelraTia.BBDrift.Common
{
    /// <summary>
    /// Conversions of parsed JSON values.
    /// </summary>
    public static class ConversionUtility
    {
        /// <summary>
        /// A JSON list (an <see cref="ArrayList"/>) as a typed array; each item is converted to <typeparamref name="T"/>.
        /// </summary>
        public static T[] ObjectToArray<T>(object value)
        {
            ArrayList list = (ArrayList)value;
            T[] array = new T[list.Count];

            for (int i = 0; i < list.Count; i++)
            {
                array[i] = (T)Convert.ChangeType(list[i], typeof(T));
            }

            return array;
        }
    }
}
