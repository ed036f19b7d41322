/*
 * Links address items into a tree in place. An item with no SubNo is a parent, and every item with
 * the same PrimaryNo and a SubNo becomes its child.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IXDELIA.PriraDex.Models.Interfaces;
using IXDELIA.PriraDex.Models.DataModels;

namespace IXDELIA.PriraDex.Models.Extensions
{
    public static class EnumerableAddressItemsExtension
    {
        /// <summary>
        /// Maintains the relationship of parent and child between instances of IAddressItem by
        /// referring to their PrimaryNo and SubNo keys.
        /// </summary>
        public static void LinkParentAndChildren(
            this IEnumerable<IAddressItem> items
            )
        {
            if (items == null)
            {
                throw new ArgumentNullException("items");
            }

            // The input is materialised once, so a lazy sequence is enumerated only once and
            // parents and children are the same object instances.
            List<IAddressItem> _items = items.ToList();

            foreach (IAddressItem item in _items)
            {
                // For example, items 509/null, 509/0 and 509/1 give parent 509 two children. If
                // two parents share a PrimaryNo, both get the same children, and Parent ends up
                // pointing to the last one processed.
                if (!item.SubNo.HasValue)
                {
                    item.Children = _items
                        .Where(p => p.PrimaryNo == item.PrimaryNo && p.SubNo.HasValue)
                        .ToList();

                    item.Children.ToList().ForEach(t =>
                    {
                        t.Parent = item;
                    });
                }
            }
        }

    }
}
