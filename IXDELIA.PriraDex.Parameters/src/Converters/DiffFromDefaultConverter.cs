using System;
using System.Linq;
using System.Windows.Data;

namespace IXDELIA.PriraDex.Parameters.Converters
{
    /// <summary>
    /// 判断输入是否异常
    /// </summary>
    internal class DiffFromDefaultConverter : IMultiValueConverter
    {
        /// <param name="values">The collection of values produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <summary>
        /// Convert the specified values, targetType, parameter and culture.
        /// </summary>
        /// <param name="values">Values.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns true only when both values are present and differ. Every other case,
            // including missing inputs, returns false.
            if (values == null)
                return false;

            if (values.Any(v => v == null))
                return false;

            try
            {
                // The casts unbox, so both values must be boxed long exactly. A boxed int, a
                // string, or fewer than two values throws and is caught below as false. Values
                // after the first two are ignored.
                return ((long)values[0] != (long)values[1]);
            }
            catch
            {
                return false;
            }
        }

        /// <param name="values">The collection of values that the binding target produces.</param>
        /// <param name="targetTypes">The array of types to convert to. The array length indicates the number and types of values that are suggested for the method to return.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <summary>
        /// 不会被使用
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
