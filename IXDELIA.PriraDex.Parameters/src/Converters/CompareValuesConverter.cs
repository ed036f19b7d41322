using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace IXDELIA.PriraDex.Parameters.Converters
{
    /// <summary>
    /// 判断多个参数是否相同
    /// </summary>
    [ValueConversion(typeof(object[]), typeof(object))]
    public class CompareValuesConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        /// <summary>
        /// 检验是否相同的数值
        /// </summary>
        /// <param name="values">Values.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null array counts as not equal.
            if (values == null)
                return false;

            // All nulls, or an empty array, count as equal.
            if (values.All(v => v == null))
                return true;

            // Equals also compares type, so boxed int 1 and boxed long 1 differ. A null among
            // non-null values gives false.
            return values.All(v => v != null && v.Equals(values[0]));
        }

        /// <summary>
        /// 不能使用的
        /// </summary>
        /// <returns>The back.</returns>
        /// <param name="value">Value.</param>
        /// <param name="targetTypes">Target types.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        /// <exception cref="System.NotImplementedException"/>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
