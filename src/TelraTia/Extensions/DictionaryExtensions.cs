using System;
using System.Collections;
using System.Collections.Generic;

namespace TelraTia.Extensions
{
    /// <summary>
    /// Provides helper methods for extended functionality for IDictionary objects
    /// </summary>
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Test if an IDictionary contains a key and if its value equals a certain testvalue
        /// </summary>
        /// <param name="self">Dictionary to check key and value of</param>
        /// <param name="key">Key to check value for</param>
        /// <param name="testValue">Value to compare with the value under the provided key</param>
        /// <returns>True if value under given key in dictionary is equal to the test value, false otherwise</returns>
        public static bool ValueEquals(this IDictionary self, object key, object testValue)
        {
            bool equals = false;

            // A key whose stored value is null gives false, even when testValue is also null.
            if (self.Contains(key) && self[key] != null)
            {
                equals = self[key].Equals(testValue);
            }

            return equals;
        }

        /// <summary>
        /// value is only written on success, so on failure it keeps whatever the caller passed in.
        /// Any conversion error is caught and reported as false.
        /// </summary>
        public static bool TryGetValue<T>(this IDictionary self, object key, ref T value)
        {
            bool passes = false;

            // First we check if the passed in self IDictionary contains the key we need
            if (self.Contains(key))
            {
                try
                {
                    // Get the valie from the dictionary
                    object foundValue = self[key];

                    // Check if the target type is an enum by checking if the enum type would be assignable from it, and by that converting it
                    if (typeof(Enum).IsAssignableFrom(typeof(T)))
                    {
                        // Enum.Parse is case-sensitive and throws for names that are not defined.
                        // The throw is caught below.
                        if (foundValue is string)
                        {
                            // We are parsing from a string to an enum
                            value = ((T)Enum.Parse(typeof(T), (string)foundValue));
                            passes = true;
                        }
                        else
                        {
                            // We are trying to parse from an int to an enum
                            int intValue = (int)Convert.ChangeType(foundValue, typeof(int));
                            // Enum.ToObject accepts numbers with no named member, so this path
                            // succeeds for any int.
                            value = (T)Enum.ToObject(typeof(T), intValue);
                            passes = true;
                        }
                    }
                    else
                    {
                        // Here we catch all other attempts by simply attempting to change a type from one to another using the built-in functionality
                        value = (T)Convert.ChangeType(foundValue, typeof(T));
                        passes = true;
                    }

                }
                catch
                {
                    return false;
                }
            }

            return passes;
        }

        public static T GetOrNull<T>(this Dictionary<string, object> dictionary, string key) where T : class
        {
            if (dictionary.ContainsKey(key))
            {
                object value = dictionary[key];
                // A null value or a value of another type gives null. No conversion is attempted.
                if (value is T)
                {
                    return dictionary[key] as T;
                }
            }

            return null;
        }

        public static T GetOrDefault<T>(this Dictionary<string, object> dictionary, string key) where T : struct
        {
            if (dictionary.ContainsKey(key))
            {
                object value = dictionary[key];
                // This is an exact boxed-type match, so a boxed int does not satisfy T = long. A
                // miss returns default(T).
                if (value is T)
                {
                    return (T)dictionary[key];
                }
            }

            return new T();
        }
    }
}
