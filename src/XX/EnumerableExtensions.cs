using System;
using System.Collections.Generic;

namespace XX
{
    public static class EnumerableExtensions
    {
        // Runs the action on each item as it passes.
        public static IEnumerable<T> Do<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
                yield return item;
            }
        }
    }
}
