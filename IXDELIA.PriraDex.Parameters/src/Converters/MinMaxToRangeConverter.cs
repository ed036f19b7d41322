using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.Extensions;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace IXDELIA.PriraDex.Parameters.Converters
{
    /// <summary>
    /// 把最小值最大值转换为范围
    /// </summary>
    [ValueConversion(typeof(object[]), typeof(string))]
    public class MinMaxToRangeConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        /// <param name="values">The collection of values produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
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
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // When every input is still DependencyProperty.UnsetValue, the bindings have not
            // resolved yet, so empty text is shown instead of throwing.
            if (values.All(s => s == DependencyProperty.UnsetValue))
                return string.Empty;

            if (values == null)
            {
                throw new ArgumentNullException("values");
            }

            // The expected order is min, max, DataType, length.
            if (values.Length != 4)
            {
                throw new ArgumentException("The converter accept 4 parameters only.", "values");
            }

            if (values.Any(v => v == null))
            {
                throw new ArgumentNullException("values");
            }

            long minVal;

            // Parsing through ToString accepts any numeric type, or a numeric string, for both min
            // and max.
            if (!long.TryParse(values[0].ToString(), out minVal))
            {
                throw new FormatException("The min value is not a valid number");
            }

            long maxVal;

            if (!long.TryParse(values[1].ToString(), out maxVal))
            {
                throw new FormatException("The max value is not a valid number");
            }

            // values[2] must be a DataType. Enum.IsDefined also rejects numbers that name no
            // member.
            if (!Enum.IsDefined(typeof(DataType), values[2]))
            {
                throw new InvalidEnumArgumentException("DataType");
            }

            int length;

            if (!int.TryParse(values[3].ToString(), out length))
            {
                throw new FormatException("The length is not a valid number");
            }

            // The DataType picks the number base for both ends, and length is passed through
            // unchanged.
            DataType dt = (DataType)values[2];
            string minString = Methods.ConvertNumberToReadableString(minVal, dt.ToBase(), length);

            string maxString = Methods.ConvertNumberToReadableString(maxVal, dt.ToBase(), length);

            // The result is the two formatted ends joined by " ~ ".
            return minString + " ~ " +  maxString;
        }

        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetTypes">The array of types to convert to. The array length indicates the number and types of values that are suggested for the method to return.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <summary>
        /// Convert the specified values, targetTypes, parameter and culture.
        /// </summary>
        /// <returns>The convert back.</returns>
        /// <param name="value">Value.</param>
        /// <param name="targetTypes">Target types.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        /// <exception cref="System.NotImplementedException"/>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion IMultiValueConverter Members
    }
}
