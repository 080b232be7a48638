/*
 * Checks a string against several prefixes, suffixes or substrings with a chosen StringComparison,
 * ordinal by default. Also provides a Contains that takes a comparison, and a hash that is stable
 * between runs.
 */
using System;

namespace TelraTia.Extensions
{
    public static class StringExtensions
    {
        public static bool StartsWithAnyOf(this string s, String[] prefixes, StringComparison comparison = StringComparison.Ordinal)
        {
            // Returns on the first match; an empty array gives false, and an empty prefix matches
            // any string.
            foreach (string prefix in prefixes)
            {
                if (s.StartsWith(prefix, comparison))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool EndsWithAnyOf(this string s, String[] suffixes, StringComparison comparison = StringComparison.Ordinal)
        {
            foreach (string suffix in suffixes)
            {
                if (s.EndsWith(suffix, comparison))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool ContainsAnyOf(this string s, String[] substrings, StringComparison comparison = StringComparison.Ordinal)
        {
            foreach (string prefix in substrings)
            {
                if (s.Contains(prefix, comparison))
                {
                    return true;
                }
            }

            return false;
        }

        public static bool Contains(this string s, string substring, StringComparison comparison = StringComparison.Ordinal)
        {
            // Arguments are checked before searching, so a null substring or an undefined
            // comparison value throws even when s would not match.
            if (substring == null)
                throw new ArgumentNullException("substring", "substring cannot be null.");
            else if (!Enum.IsDefined(typeof(StringComparison), comparison))
                throw new ArgumentException("comparison is not a member of StringComparison", "comparison");

            // IndexOf returns 0 for an empty substring, so an empty substring always counts as
            // contained.
            return s.IndexOf(substring, comparison) >= 0;
        }

        /// <summary>
        /// A hash of the characters that is the same on every run (string.GetHashCode is randomised per process on .NET).
        /// </summary>
        public static int GetStableHashCode(this string s)
        {
            unchecked
            {
                // These are the 32-bit FNV-1a offset basis and prime; each UTF-16 char is XORed in
                // whole, not byte by byte. unchecked lets the multiply wrap, and an empty string
                // returns the basis cast to int, -2128831035.
                uint hash = 2166136261;
                foreach (char c in s)
                {
                    hash = (hash ^ c) * 16777619;
                }
                return (int)hash;
            }
        }
    }
}
