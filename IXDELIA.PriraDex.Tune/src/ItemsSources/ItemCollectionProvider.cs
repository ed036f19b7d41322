/*
 * Turns an enum type into a property-grid ItemCollection of value and name pairs, for use as an
 * items source, and rejects any type that is not an enum.
 */
using System;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using IXDELIA.PriraDex.Models.Enums;

namespace IXDELIA.PriraDex.Tune.ItemsSources
{
    public static class ItemCollectionProvider
    {
        public static ItemCollection CreateItemCollectionFromEnumItemType(Type type)
        {
            if (!type.IsEnum)
            {
                throw new ArgumentException("Type argument is not Enum type.", nameof(type));
            }
            // Values and display names come from EnumItem.CreateEnumItems, and they are added in
            // the order it returns them.
            var enumItems = EnumItem.CreateEnumItems(type);
            var col = new ItemCollection();
            foreach (var enumItem in enumItems)
            {
                col.Add(enumItem.Value, enumItem.Name);
            }
            return col;
        }
    }
}
