/*
 * Supplies the property grid's control-mode choices as a new list, with one entry per
 * ControlModeType value, built on every GetValues call.
 */
using IXDELIA.PriraDex.Business.LinearPositionAndSpeedLoopParametersAdjust.Enumerations;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace IXDELIA.PriraDex.Business.LinearPositionAndSpeedLoopParametersAdjust.ItemsSources
{
    public class ControlModeTypeItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            return ItemCollectionProvider.CreateItemCollectionFromEnumItemType(typeof(ControlModeType));
        }
    }
}
