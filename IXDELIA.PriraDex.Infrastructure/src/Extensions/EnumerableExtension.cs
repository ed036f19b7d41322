using System;
using System.Collections.Generic;

namespace IXDELIA.PriraDex.Infrastructure.Extensions
{
    public static class EnumerableExtension
    {
        /// <summary>
        /// Runs the action on each item in order, for sequences that have no ForEach of their own
        /// (plot element collections, observable collections, query results).
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }
    }
}
