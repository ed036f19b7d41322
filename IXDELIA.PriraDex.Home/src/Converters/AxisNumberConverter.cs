/*
 * Shows a zero-based uint axis index as one-based, so axis 0 displays as 1. The value must be a
 * boxed uint, or the unboxing cast throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace IXDELIA.PriraDex.Home.Converters
{
    [ValueConversion(typeof(uint), typeof(uint))]
    public class AxisNumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (uint)value + 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
