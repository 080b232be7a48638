/*
 * Runs action on each item in order; an empty sequence never calls it, and a null action throws on
 * the first item.
 */
using System.Collections;
using System.Collections.Generic;
using System;

namespace TelraTia.Extensions
{
    public static class IEnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> ie, Action<T> action)
        {
            foreach (var item in ie)
            {
                action(item);
            }
        }
    }
}
