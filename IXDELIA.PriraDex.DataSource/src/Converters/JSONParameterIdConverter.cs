/*
 * Formats a Parameter as its display ID for one-way WPF binding: the prefix, a space, the primary
 * number shown as at least three characters, then a dot and the sub number when there is one.
 */
using IXDELIA.PriraDex.DataSource.Model;
using System;
using System.Windows.Data;

namespace IXDELIA.PriraDex.DataSource.Converters
{
    /// <summary>
    /// 国际化：参数ID
    /// </summary>    
    [ValueConversion(typeof(Parameter), typeof(string))]
    public class JSONParameterIdConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Parameter paramData = value as Parameter;
            // Anything that isn't a Parameter, null included, shows as an empty string.
            if (paramData == null)
            {
                return string.Empty;
            }

            string idNo = paramData.PrimaryNo.ToString();

            // 自动补零
            while (idNo.Length < 3)
            {
                idNo = "0" + idNo;
            }

            // 16-20 转换
            if (idNo.Length > 3)
            {
                // A four-digit number gets its first two digits written in hex, so 1205 becomes
                // "12" → 12 → "C", then "05", giving C05.
                string idNoMain = string.Format("{0:X}", int.Parse(idNo.Substring(0, 2)));
                string idNoTail = idNo.Substring(2, 2);
                idNo = idNoMain + idNoTail;
            }

            string preFix = paramData.GetPredix();
            // Example: a prefix of P with number 7 gives "P 007", or "P 007.2" when the sub number
            // is 2.
            if (paramData.SubNo == null)
            {
                return preFix +" "+ idNo;
            }
            else
            {
                return string.Format("{0} {1}.{2}", preFix, idNo, paramData.SubNo);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
