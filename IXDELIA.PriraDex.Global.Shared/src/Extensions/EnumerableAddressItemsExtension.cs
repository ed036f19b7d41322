/*
 * Links and checks address items identified by PrimaryNo and an optional SubNo.
 * LinkParentAndChildren treats an item without a SubNo as a parent and gives it, as children,
 * every item with its PrimaryNo that has a SubNo. Verify throws InvalidDataException at the first
 * duplicate Id, empty Name or duplicate number pair, and logs the Id of the item found.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using IXDELIA.PriraDex.Global.Shared.Interfaces;

using JetBrains.Annotations;

using NLog;

namespace IXDELIA.PriraDex.Global.Shared.Extensions
{
    public static class EnumerableAddressItemsExtension
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public static void LinkParentAndChildren([NotNull] this IEnumerable<IAddressItem> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            // The source is enumerated once, so the child search and the Parent assignment both
            // work on the same item instances.
            var list = items.ToList();
            foreach (var item in list)
            {
                if (item.SubNo.HasValue)
                {
                    continue;
                }

                // Example: a parent with PrimaryNo 3 gets (3,1) and (3,2) but not (4,1). If two
                // parents share a PrimaryNo, both get the same children, and the later parent in
                // the loop ends up as their Parent.
                item.Children = list.Where(p => p.PrimaryNo == item.PrimaryNo && p.SubNo != null).ToList();
                item.Children.ForEach(x => { x.Parent = item; });
            }
        }

        public static void Verify(this IEnumerable<IAddressItem> items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            var list = items.ToList();

            // Quadratic scan: an item is a duplicate when some other item that is not Equal to it
            // has the same Id.
            var any = list.Find(x => list.Any(y => !x.Equals(y) && x.Id == y.Id));
            if (any != null)
            {
                Logger.Error("Duplicate Id found, the Id is {0}.", any.Id);
                throw new InvalidDataException("Id");
            }

            any = list.Find(x => string.IsNullOrEmpty(x.Name));
            if (any != null)
            {
                Logger.Error("Empty Name found, the Id is {0}.", any.Id);
                throw new InvalidDataException("Name");
            }

            // Nullable equality makes (5, null) equal to (5, null), so two parents with one
            // PrimaryNo also fail here.
            any = list.Find(
                x => list.Any(
                    y => !x.Equals(y) && x.PrimaryNo == y.PrimaryNo
                         && x.SubNo == y.SubNo
                         && x.SubNo.HasValue == y.SubNo.HasValue));
            if (any != null)
            {
                Logger.Error("Duplicate PrimaryNo and SubNo found, the Id is {0}", any.Id);
                throw new InvalidDataException("PrimaryNo");
            }
        }
    }
}
