using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Extensions;

namespace IXDELIA.PriraDex.Parameters.Converters
{
    /// <summary>
    /// 值转换为可视字符串.
    /// </summary>
    [ValueConversion(typeof(object[]), typeof(string))]
    public class ValueToReadableStringConverter : IMultiValueConverter
    {
        /// <summary>
        /// Defaultvalue.
        /// </summary>
        long defaultValue;
        /// <summary>
        ///Minvalue.
        /// </summary>
        long minValue;


        /// <param name="targetTypes">The array of types to convert to. The array length indicates the number and types of values that are suggested for the method to return.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <summary>
        /// Convert the specified values, targetType, parameter and culture.
        /// </summary>
        /// <returns>The convert.</returns>
        /// <param name="values">Values.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Shows empty text while the bindings are still unresolved.
            if (values.All(s => s == DependencyProperty.UnsetValue))
            {
                return string.Empty;
            }

            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            // The expected order is value, DataType, length, min. This differs from
            // MinMaxToRangeConverter, which takes min and max first.
            if (values.Length != 4)
            {
                throw new ArgumentException("The converter accept 4 parameters only.", "values");
            }

            // A missing value shows as empty text rather than throwing.
            if (values[0] == null)
            {
                return string.Empty;
            }
            // Both casts unbox directly, so value and min must be boxed long; any other numeric
            // type throws InvalidCastException.
            defaultValue = (long)values[0];
            minValue = (long)values[3];
            // A value below the minimum is shown as empty text.
            if (defaultValue < minValue)
            {
                return string.Empty;
            }
            if (values.Any(v => v == null))
            {
                throw new ArgumentNullException("values");
            }
            int val;
            // The value is parsed again as int, so a long outside the int range fails here and
            // throws FormatException.
            if (!int.TryParse(values[0].ToString(), out val))
            {
                throw new FormatException("The min value is not a valid number");
            }

            if (!Enum.IsDefined(typeof(DataType), values[1]))
            {
                throw new InvalidEnumArgumentException("DataType");
            }

            int length;

            if (!int.TryParse(values[2].ToString(), out length))
            {
                throw new FormatException("The length is not a valid number");
            }

            DataType dt = (DataType)values[1];
            // Formats in the base chosen by the DataType, with the given length.
            return Methods.ConvertNumberToReadableString(val, dt.ToBase(), length);
        }

        /// <param name="values">The collection of values that the binding target produces.</param>
        /// <param name="targetTypes">The array of types to convert to. The array length indicates the number and types of values that are suggested for the method to return.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <summary>
        /// 不要使用
        /// </summary>
        /// <returns>The convert back.</returns>
        /// <param name="value">Value.</param>
        /// <param name="targetTypes">Target types.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        /// <exception cref="System.NotImplementedException"/>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
