/*
 * Gives an IO group its display name: a MonitorParameter group key shows the parameter's Name, and
 * any other key, or a parameter whose Name is null, is shown unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.Monitor.Converters
{
    /// <summary>
    /// Names an IO group by its parent parameter's name.
    /// </summary>
    public class ParentNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as MonitorParameter)?.Name ?? value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding only goes one way; writing back from the view throws.
            throw new NotSupportedException();
        }
    }
}
