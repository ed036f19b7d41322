/*
 * Turns a bound value into a WPF Visibility for one-way bindings: any Parameter instance,
 * subclasses included, gives Visible, while null or any other object gives Collapsed. Converting
 * back always throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Business.InputReference.Converters
{
    [ValueConversion(typeof(Parameter), typeof(Visibility))]
    public class ParameterToVisibilityConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Parameter ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
