/*
 * Value converter that derives from BlackBoxViewModel to reach its servo connection. Convert
 * ignores the bound value, reads eight registers from 0x2210, and returns true only when the first
 * equals 0xF26. ConvertBack throws.
 */
using IXDELIA.PriraDex.Advance.DataModels;
using IXDELIA.PriraDex.Advance.DataModels.Enumerations;
using IXDELIA.PriraDex.Advance.ViewModels;
using Prism.Ioc;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;

namespace IXDELIA.PriraDex.Advance.Converters
{
    public class BlackBoxStartBtnEnableConveter : BlackBoxViewModel, IValueConverter
    {
        public BlackBoxStartBtnEnableConveter(IContainerProvider containerProvider) : base(containerProvider)
        {

        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // The read runs on the thread pool. The Result access below blocks until it finishes
            // and rethrows any read failure wrapped in an AggregateException.
            Task<List<int>> result =   Task.Run(() => GetResultAsync());
            var item = Model.BlackBoxChannelCollection[0];

            if (result.Result[0] == 0xF26)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public async Task<List<int>> GetResultAsync()
        {
            // The awaited register values are copied into a List, and Convert checks only index 0.
            return (await _servo.ReadRangeAsync(0x2210, 8)).ToList();
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
