using System;
using System.Globalization;
using System.Windows.Data;
using IXDELIA.PriraDex.Models.Interfaces;

namespace IXDELIA.PriraDex.Monitor.Converters
{
    /// <summary>
    /// Groups the status monitor's switch items under their parent: gives the parent's name key
    /// ("" for an item without a parent).
    /// </summary>
    public class ParentNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as IAddressItem)?.Name ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
