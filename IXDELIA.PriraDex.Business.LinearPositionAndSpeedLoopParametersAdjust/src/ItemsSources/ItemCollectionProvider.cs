using IXDELIA.PriraDex.Global.Shared.Models;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using System;

namespace IXDELIA.PriraDex.Business.LinearPositionAndSpeedLoopParametersAdjust.ItemsSources
{
    public static class ItemCollectionProvider
    {
        /// <summary>
        /// Builds a property-grid item list from an enum, one entry per value, using the name that
        /// EnumItem yields for it.
        /// </summary>
        public static ItemCollection CreateItemCollectionFromEnumItemType(Type type)
        {
            if (!type.IsEnum)
            {
                throw new ArgumentException("Type argument is not Enum type.", nameof(type));
            }
            var enumItems = EnumItem.CreateEnumItems(type);
            ItemCollection res = new ItemCollection();
            foreach (var enumItem in enumItems)
            {
                res.Add(enumItem.Value, enumItem.Name);
            }

            return res;
        }
    }
}
