/*
 * Offers the SampleType choices to a PropertyGrid editor without Velocity, leaving None, Position
 * and Offset.
 */
using IXDELIA.PriraDex.Business.ManualParametersTuning.Enumerations;
using System;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace IXDELIA.PriraDex.Business.ManualParametersTuning.ItemsSources
{
    public class SampleTypeItemsSourceWithoutVelocity : IItemsSource
    {
        public ItemCollection GetValues()
        {
            ItemCollection res = ItemCollectionProvider.CreateItemCollectionFromEnumItemType(typeof(SampleType));
            int index = res.FindIndex(x => Convert.ToInt32(x.Value) == (int)SampleType.Velocity);
            // Removal by index assumes the entry exists; a -1 from FindIndex would make RemoveAt
            // throw.
            res.RemoveAt(index);
            return res;
        }
    }
}
