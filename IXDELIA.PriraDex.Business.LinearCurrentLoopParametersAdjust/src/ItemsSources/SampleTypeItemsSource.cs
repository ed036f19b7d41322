/*
 * Supplies property grid choices for SampleType: the full enum collection minus its None entry.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

using IXDELIA.PriraDex.Business.LinearCurrentLoopParametersAdjust.Enumerations;

namespace IXDELIA.PriraDex.Business.LinearCurrentLoopParametersAdjust.ItemsSources
{
    public class SampleTypeItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            var items = ItemCollectionProvider.CreateItemCollectionFromEnumItemType
                (typeof(SampleType));

            // Entry values are boxed enums, so Convert.ToInt32 gives the underlying number, and
            // the None entry matches 1.
            var targetIndex = items.FindIndex(x => System.Convert.ToInt32(x.Value) == (int)SampleType.None);

            items.RemoveAt(targetIndex);

            return items;
        }
    }
}
