using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace IXDELIA.PriraDex.Functions.Converters
{
    /// <summary>
    /// Shows a guide step only while the guide's SelectedIndex equals the step number given as
    /// the converter parameter. Hidden steps stay in the tree, so the region hosts among them
    /// exist before the guide navigates into them.
    /// </summary>
    public class StepVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value?.ToString() == parameter?.ToString() ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
