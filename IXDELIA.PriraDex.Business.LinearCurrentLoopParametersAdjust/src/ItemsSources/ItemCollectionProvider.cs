/*
 * Turns an enum type into an Xceed property grid ItemCollection with one entry per item from
 * EnumItem.CreateEnumItems, storing each item's value with its name as display text.
 */
using System;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.LinearCurrentLoopParametersAdjust.ItemsSources
{
    public static class ItemCollectionProvider
    {
        public static ItemCollection CreateItemCollectionFromEnumItemType(Type type)
        {
            // Non-enum types are rejected before EnumItem is asked for any items.
            if (!type.IsEnum)
            {
                throw new ArgumentException("Type argument is not Enum type.", "type");
            }

            var enumItems = EnumItem.CreateEnumItems(type);

            var collection = new ItemCollection();

            foreach (var enumItem in enumItems)
            {
                collection.Add(enumItem.Value, enumItem.Name);
            }

            return collection;
        }
    }
}
