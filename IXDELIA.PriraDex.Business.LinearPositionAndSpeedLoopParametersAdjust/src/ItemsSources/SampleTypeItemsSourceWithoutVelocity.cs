using IXDELIA.PriraDex.Business.LinearPositionAndSpeedLoopParametersAdjust.Enumerations;
using System;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace IXDELIA.PriraDex.Business.LinearPositionAndSpeedLoopParametersAdjust.ItemsSources
{
    /// <summary>
    /// Sample types of the right axis: WriteSampleTypesAsync takes Position, PositionOffset or Current there.
    /// </summary>
    public class SampleTypeItemsSourceWithoutVelocity : IItemsSource
    {
        public ItemCollection GetValues()
        {
            ItemCollection res = ItemCollectionProvider.CreateItemCollectionFromEnumItemType(typeof(SampleType));
            int index = res.FindIndex(x => Convert.ToInt32(x.Value) == (int)SampleType.Velocity);
            res.RemoveAt(index);
            return res;
        }
    }
}
