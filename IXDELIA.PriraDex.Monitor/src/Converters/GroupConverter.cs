/*
 * Finds the motor of the servo passed as ConverterParameter whose AxisNumber equals the bound
 * value and returns its string form. A null value gives 0, a value that does not parse as uint
 * throws FormatException, and a missing servo or axis throws NotSupportedException.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using IXDELIA.PriraDex.Models.Device;

namespace IXDELIA.PriraDex.Monitor.Converters
{
    public class GroupConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return 0;
            var device = parameter as IServo;
            if (!uint.TryParse(value.ToString(), out var axisNumber))
                throw new FormatException();
            var motor = device?.Motors.ToList().Find(m => m.AxisNumber == axisNumber);
            if (motor == null)
                throw new NotSupportedException();
            return motor.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
