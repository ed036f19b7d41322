using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace IXDELIA.PriraDex.Business.Fft.DataServices
{
    /// <summary>
    /// The sample frequencies (Hz) the property grid offers; the lowest is the model's default.
    /// </summary>
    public class SampleFrequencyItemsSource : IItemsSource
    {
        public ItemCollection GetValues()
        {
            return new ItemCollection
            {
                { 1000, "1000" },
                { 2000, "2000" },
                { 5000, "5000" },
                { 10000, "10000" }
            };
        }
    }
}
