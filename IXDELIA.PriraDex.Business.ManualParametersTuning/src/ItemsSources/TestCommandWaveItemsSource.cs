/*
 * Offers every TestCommandWave member, unfiltered, as choices for a PropertyGrid editor.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;
using IXDELIA.PriraDex.Business.ManualParametersTuning.Enumerations;

namespace IXDELIA.PriraDex.Business.ManualParametersTuning.ItemsSources
{
    public class TestCommandWaveItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            // A new collection is built on each call.
            return ItemCollectionProvider.CreateItemCollectionFromEnumItemType(typeof(TestCommandWave));
        }
    }
}
