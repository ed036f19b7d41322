/*
 * Supplies fixed choice lists for Xceed PropertyGrid editors through IItemsSource.
 */
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace IXDELIA.PriraDex.Advance.DataServices
{
    class CircleSettingsItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            // Single-argument Add uses the same string as both the stored value and the displayed
            // text.
            ItemCollection collections = new ItemCollection()
            {
                "4",
                "8"
            };

            return collections;
        }
    }

    /// <summary>
    /// 采样频率设置
    /// </summary>
    public class SampleFrequencyItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            // Each pair calls Add(value, displayName), so the grid shows text such as "5000" but
            // stores the integer 5000.
            ItemCollection collections = new ItemCollection()
            {
                {
                    1000, "1000"
                },
                {
                    2000, "2000"
                },
                {
                    5000, "5000"
                },
                {
                    10000, "10000"
                }
            };

            return collections;
        }
    }
}
