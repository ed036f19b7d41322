using System;
using Prism.Ioc;
using System.Windows.Data;
using IXDELIA.PriraDex.Infrastructure;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Connection;

namespace IXDELIA.PriraDex.Parameters.Converters
{
    /// <summary>
    /// 转换参数是不是需要重启
    /// </summary>
    public class NeedRestartConverter : IValueConverter
    {
        #region IValueConverter impl.

        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <summary>
        /// 把原始数据转换为目标数据
        /// </summary>
        /// <returns>The convert.</returns>
        /// <c>Object</c>
        public object Convert(object value,Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // value must be a boxed bool; null throws. The text is a fixed English "Yes" or "No",
            // not taken from the resource files, so it does not follow the UI language.
            if ((bool)value)
                return "Yes";
            
            return "No";
        }

        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <summary>
        /// 把目标数据转换为原始数据
        /// </summary>
        /// <returns>The convert back.</returns>
        /// <c>Object</c>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This converter is for display only and has no conversion back.
            throw new NotImplementedException();
        }
        #endregion IValueConverter impl.
    }
}
