/*
 * List helpers: appending in reverse, a bounded search, a null-or-empty check, an in-place
 * shuffle, and building a key-to-path dictionary from asset pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Random = System.Random;

namespace TelraTia.Extensions
{
    public static class ListExtensions
    {
        public static void AddRangeReverse<T>(this List<T> list, IEnumerable<T> items)
        {
            // Items go in last to first, so [1, 2, 3] appends 3, 2, 1. For a sequence that is not
            // an IList, each ElementAt call enumerates from the start.
            for (int i = items.Count() - 1; i >= 0; i--)
            {
                list.Add(items.ElementAt(i));
            }
        }

        public static bool ContainsWithin<T>(this List<T> list, T item, int startIndex, int endIndex)
        {
            bool found = false;

            // The range is inclusive at both ends and must cover at least two elements. Start 1
            // and end 3 check indices 1, 2 and 3. Start equal to end, or any index outside the
            // list, returns false without searching. A null element in the range throws on Equals.
            if(endIndex > startIndex && 
               startIndex >= 0 && startIndex < list.Count && 
               endIndex >= 0 && endIndex < list.Count)
            {
                for(int i = startIndex; i <= endIndex; i++)
                {
                    if(list[i].Equals(item))
                    {
                        found = true;
                    }
                }
            }

            return found;
        }

        /// <summary>
        /// Checks to see if a list is null or empty
        /// </summary>
        /// <param name="list">List to check</param>
        /// <returns>True if the list is null or empty, false otherwise</returns>
        public static bool IsNullOrEmpty<T>(this List<T> list)
        {
            return (list == null || list.Count == 0);
        }

        // Shuffle the variables in an array 
        public static void Shuffle<T>(this List<T> list)
        {
            Random random = new Random();
            int n = list.Count;

            // Fisher-Yates shuffle. For three items, n drops to 2 and index 2 swaps with a random
            // index in 0..2; then n drops to 1 and index 1 swaps with one in 0..1. Lists of 0 or 1
            // items stay as they are.
            while (n > 1)
            {
                n--;
                int randomInt = random.Next(n + 1);
                T value = list[randomInt];

                list[randomInt] = list[n];
                list[n] = value;
            }
        }

        public static Dictionary<string, string> ConvertLoaderAssetKeyValuePairToDictionary(this IList<ResourceAssetLoader.sAssetKeyValuePair> List)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            for (int i = 0; i < List.Count; i++)
            {
                // Indexer assignment lets a repeated key overwrite the earlier path, so the last
                // pair wins.
                dict[List[i].key] = List[i].AssetPath;
            }
            return dict;
        }
    }
}
