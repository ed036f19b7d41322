/*
 * WPF converter returning true when the bound ServoStatus equals any entry of the ServoStatus
 * array passed as the converter parameter.
 */
namespace IXDELIA.PriraDex.Global.Shared.Converters
{
    using System;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Data;
    using Enumerations;

    [ValueConversion(typeof(ServoStatus), typeof(bool))]
    public class ServoStatusToIsEnabledConverter : IValueConverter
    {
        #region Interface Methods

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var args = parameter as ServoStatus[];
            // A parameter that is not a ServoStatus array, or a null value, yields false; a
            // non-null value must unbox as ServoStatus, or the cast throws.
            if (args != null && value != null)
            {
                var servoStatus = (ServoStatus)value;
                return args.Any(x => x == servoStatus);
            }

            return false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
