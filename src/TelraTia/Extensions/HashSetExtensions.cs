/*
 * Adds each item to the set; HashSet.Add ignores an item already present, so duplicates are
 * skipped without error.
 */
using System.Collections;
using System.Collections.Generic;

namespace TelraTia.Extensions
{
    public static class HashSetExtensions
    {
        public static void AddRange<T>(this HashSet<T> list, IEnumerable<T> items)
        {
            foreach (T item in items)
            {
                list.Add(item);
            }
        }
    }
}
