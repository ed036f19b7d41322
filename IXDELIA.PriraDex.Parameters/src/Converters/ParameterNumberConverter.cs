using System;
using System.Globalization;
using System.Windows.Data;
using IXDELIA.PriraDex.Models.DataModels;

namespace IXDELIA.PriraDex.Parameters.Converters
{
    /// <summary>
    /// 转换参数的数字到字符串.
    /// </summary>
    [ValueConversion(typeof(Parameter), typeof(string))]
    internal class ParameterNumberConverter : IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Convert the specified value, targetType, parameter and culture.
        /// </summary>
        /// <returns>The convert.</returns>
        /// <param name="value">Value.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Parameter p = value as Parameter;
            if (p == null) return string.Empty;

            // Pads PrimaryNo to at least three digits, so 5 becomes "005".
            string num = p.PrimaryNo.ToString();
            while (num.Length < 3)
            {
                num = "0" + num;
            }

            // With four or more digits, the first two are shown as hex and the next two are kept.
            // For example, 1005 becomes "A05" and 1234 becomes "C34". Digits after the fourth are
            // dropped.
            if (num.Length > 3)
            {
                var s = string.Format("{0:X}", int.Parse(num.Substring(0, 2)));
                var r = num.Substring(2, 2);
                num = s + r;
            }

            String pref= p.GetPredix();
            // With SubNo 3, the output is the prefix, a space, then "005.3".
            if (!p.SubNo.HasValue)
                return String.Format("{0} {1}",pref, num);
            return string.Format("{0} {1}.{2}",pref, num, p.SubNo);
        }

        /// <summary>
        /// Cconvert the specified value, targetType, parameter and culture.
        /// </summary>
        /// <returns>The conver.</returns>
        /// <param name="value">Value.</param>
        /// <param name="targetType">Target type.</param>
        /// <param name="parameter">Parameter.</param>
        /// <param name="culture">Culture.</param>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion IValueConverter Members
    }
}
