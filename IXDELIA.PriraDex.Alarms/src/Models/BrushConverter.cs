/*
 * WPF binding converter that passes a brush through unchanged but substitutes white when the value
 * is null, not a brush, or transparent. Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace IXDELIA.PriraDex.Alarms.Models
{
    public class BrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var brush = value as Brush;

            // Brush does not overload ==, so this is a reference test: only the shared
            // Brushes.Transparent instance is swapped for white.
            if (brush == null || brush == Brushes.Transparent)
                return Brushes.White;

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
