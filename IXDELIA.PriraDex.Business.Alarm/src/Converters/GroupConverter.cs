using System;
using System.Globalization;
using System.Windows.Data;

namespace IXDELIA.PriraDex.Business.Alarm.Converters
{
    /// <summary>
    /// Names an axis group by its 1-based axis number ("#1" for axis 0).
    /// </summary>
    public class GroupConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is uint axis ? $"#{axis + 1}" : value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
