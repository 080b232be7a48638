using System;
using System.Linq;
using TelraTia.Extensions;
using UnityEngine;

namespace TelraTia.Extensions
{
    /// <summary>
    /// <para>Source:<para/>
    /// <a href="http://stackoverflow.com/questions/11668661/removing-all-delegates-from-an-event-why-doesnt-this-work/11668792#11668792">stackoverflow.com</a> 
    /// <para>Provides simple helper functions that can be used to Add and Remove delegates only if they are not already added.<para/>
    /// <para>Naively added delegates severely harm your application's performance as they are called a large number of times.
    /// It's easy to forget to properly remove them and it gets hard to keep track of what delegates are still present.<para/>
    /// <para>Rule: do not allow the underlying invocation list to contain duplicates.<para/>
    /// </summary>
    public static class DelegateExtensions
    {
        // Action

        /// <summary>
        /// Only adds the delegate if the action does not already contain it and if both are not null.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="value"></param>
        public static void Add(ref Action action, Action value)
        {
            // Check for null delegate.
            if (value != null)
            {
                // The match uses delegate equality, meaning the same target and the same method. A
                // fresh lambda or closure never matches an earlier one. A multicast value equals
                // no single entry, so it is always added.
                if (action == null || action.GetInvocationList().Contains(value) == false)
                {
                    action += value;
                }
            }
        }

        /// <summary>
        /// Only removes the delegate if the action contains it and if both are not null.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="value"></param>
        public static void Remove(ref Action action, Action value)
        {
            // Check for null delegate.
            if (value != null)
            {
                // Check for the subscription before removing.
                if (action != null && action.GetInvocationList().Contains<Delegate>(value))
                {
                    // -= removes the last occurrence of value from the invocation list.
                    action -= value;
                }
            }
        }

        // Generic Action <T>

        /// <summary>
        /// Only adds the delegate if the action does not already contain it and if both are not null.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="value"></param>
        public static void Add<T>(ref Action<T> action, Action<T> value)
        {
            // Check for null delegate.
            if (value != null)
            {
                // Same duplicate rule as the Action overload. Two delegates are equal only if
                // their target and method are equal.
                if (action == null || action.GetInvocationList().Contains(value) == false)
                {
                    action += value;
                }
            }
        }

        /// <summary>
        /// Only removes the delegate if the action contains it and if both are not null.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="value"></param>
        public static void Remove<T>(ref Action<T> action, Action<T> value)
        {
            // Check for null delegate.
            if (value != null)
            {
                // Check for the subscription before removing.
                if (action != null && action.GetInvocationList().Contains<Delegate>(value))
                {
                    action -= value;
                }
            }
        }

        // Generic Action<T, U>

        /// <summary>
        /// Only adds the delegate if the action does not already contain it and if both are not null.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="value"></param>
        public static void Add<T, U>(ref Action<T, U> action, Action<T, U> value)
        {
            // Check for null delegate.
            if (value != null)
            {
                // Same duplicate rule as the Action overload.
                if (action == null || action.GetInvocationList().Contains(value) == false)
                {
                    action += value;
                }
            }
        }

        /// <summary>
        /// Only removes the delegate if the action contains it and if both are not null.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="value"></param>
        public static void Remove<T, U>(ref Action<T, U> action, Action<T, U> value)
        {
            // Check for null delegate.
            if (value != null)
            {
                // Check for the subscription before removing.
                if (action != null && action.GetInvocationList().Contains<Delegate>(value))
                {
                    action -= value;
                }
            }
        }
    }
}
