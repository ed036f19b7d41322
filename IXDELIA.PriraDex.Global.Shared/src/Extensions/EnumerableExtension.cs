/*
 * Runs an action on every element of a sequence, in order, and throws ArgumentNullException before
 * enumerating if the sequence or the action is null.
 */
using System;
using System.Collections.Generic;

using JetBrains.Annotations;

namespace IXDELIA.PriraDex.Global.Shared.Extensions
{
    public static class EnumerableExtension
    {
        public static void ForEach<T>([NotNull] this IEnumerable<T> items, [NotNull] Action<T> action)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // The source is enumerated once. An exception thrown by the action stops the loop, so
            // later items are skipped.
            foreach (var item in items)
            {
                action(item);
            }
        }
    }
}
