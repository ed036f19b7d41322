/*
 * Offers the SampleType choices to a PropertyGrid editor, leaving only Velocity and Position.
 */
using IXDELIA.PriraDex.Business.ManualParametersTuning.Enumerations;
using System;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace IXDELIA.PriraDex.Business.ManualParametersTuning.ItemsSources
{
    public class SampleTypeItemsSourceWithoutOffsetAndNone : IItemsSource
    {
        public ItemCollection GetValues()
        {
            ItemCollection res = ItemCollectionProvider.CreateItemCollectionFromEnumItemType(typeof(SampleType));
            // A missing value gives index -1, which makes RemoveAt throw.
            int index = res.FindIndex(x => Convert.ToInt32(x.Value) == (int)SampleType.Offset);
            res.RemoveAt(index);
            // Searched again since the first removal shifts later indexes.
            index = res.FindIndex(x => Convert.ToInt32(x.Value) == (int)SampleType.None);
            res.RemoveAt(index);
            return res;
        }
    }
}
