/*
 * Supplies the fixed choices 10 through 100 in steps of 10, as strings, for a property grid; each
 * call builds a new collection.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace IXDELIA.PriraDex.Monitor.DataModels.DataServices
{
    class TracePeriodItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            var itemSource = new ItemCollection
            {
                "10",
                "20",
                "30",
                "40",
                "50",
                "60",
                "70",
                "80",
                "90",
                "100"
            };
            return itemSource;
        }
    }
}
