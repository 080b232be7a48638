/*
 * Reads a typed value from a Hashtable, returning @default when the key is missing, the stored
 * value is null, or an enum string cannot be parsed. Enums are parsed from names or converted from
 * numbers. Other value types go through Convert.ChangeType, and reference types are cast directly.
 */
using System;
using System.Collections;

namespace TelraTia
{
    public static class HashtableExtensions
    {
        public static T GetValue<T>(this Hashtable hashtable, object key, T @default = default(T))
        {
            T returnVal = @default;
            if(hashtable.ContainsKey(key))
            {
                Type inputType = typeof(T);
                object value = hashtable[key];
 
                if (typeof(Enum).IsAssignableFrom(inputType)) //If the value is an enum we need to parse it. 
                {
                    if(value is string)
                    {
                        try
                        {
                            returnVal = ((T)Enum.Parse(inputType, (string)value));
                        }
                        catch
                        {
                            return returnVal; 
                        }
                    }
                    else if (value != null)
                    {
                        // Numbers are converted to int first, so a stored 2L becomes the enum
                        // value 2. A value Convert cannot handle throws out of this method, since
                        // only the string parse is inside try.
                        int intValue = (int)Convert.ChangeType(value, typeof(int));
                        returnVal = (T)Enum.ToObject(inputType, intValue);
                    }

              
                }
                else if (inputType.IsValueType) //If it's a value type check it's type
                {
                    // An empty string stored for a value type, e.g. "" read as int, returns
                    // @default instead of reaching Convert.
                    bool emptyStringIfNotString = (value as string == string.Empty && inputType != typeof(string));
                    if (!emptyStringIfNotString && value != null)
                    {
                        returnVal = (T)Convert.ChangeType(value, inputType);
                    }
                }
                else if (value != null)
                {
                    // A stored object of an unrelated type throws InvalidCastException.
                    returnVal = (T)value;
                }
            }
            return returnVal;
        }
    }
}
