/*
 * WPF converter that ignores the bound value and parameter and reports whether
 * Instances.CurrentDevice has more than one motor. It returns a Visibility when the binding target
 * is Visibility and a bool otherwise.
 */
namespace IXDELIA.PriraDex.Global.Shared.Converters
{
    using System;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Data;
    using Models;

    public class AxisCountToVisibilityOrBoolConverter : IValueConverter
    {
        #region Interface Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The target type is matched by its full name string; one motor or none gives
            // Collapsed or false.
            if (targetType.FullName != null && targetType.FullName.Equals("System.Windows.Visibility"))
            {
                return Instances.CurrentDevice.Motors.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
            }

            return Instances.CurrentDevice.Motors.Count > 1;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
