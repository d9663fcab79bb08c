/*
 * Adds an eager Do extension that runs an action on each item at once and returns the same source
 * sequence.
 */
using System;
using System.Collections.Generic;

namespace ValteTia.Updater
{
    public static class EnumableExtesion
    {
        public static IEnumerable<T> Do<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T item in source)
            {
                action(item);
            }
            return source;
        }
    }
}
