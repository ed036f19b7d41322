using System;
using System.Windows;
using System.Windows.Data;

namespace IXDELIA.PriraDex.Parameters.Converters
{
    /// <summary>
    /// 转换值到是否显示.
    /// </summary>
    public class BoolConveter : IValueConverter
    {
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <summary>
        /// 将原始数据转换为目标数据
        /// </summary>
        /// <returns>The convert.</returns>
        /// <c>Object</c>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // value must be a boxed bool; null or any other type throws InvalidCastException.
            // False maps to Collapsed, which frees the element's layout space, unlike Hidden.
            if ((bool)value)
                return Visibility.Visible;
            return Visibility.Collapsed;
        }

        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <summary>
        /// 将目标数据转换为原始数据
        /// </summary>
        /// <returns>The convert back.</returns>
        /// <c>Object</c>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This is a one-way converter, so a TwoWay binding throws here.
            throw new NotImplementedException();
        }
    }
}
