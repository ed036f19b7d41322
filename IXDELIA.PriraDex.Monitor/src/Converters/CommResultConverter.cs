/*
 * Turns a hex reply string into text for display: a 0103 prefix yields space-separated decimal
 * values, a 0106 prefix yields one value, and anything else yields "error".
 */
using System;
using System.Globalization;
using System.Windows.Data;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Models.Device;

namespace IXDELIA.PriraDex.Monitor.Converters
{
    public class CommResultConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string result = string.Empty;
            string full = value.ToString();
            if (full.StartsWith("0103"))
            {
                // Characters 4-5 hold a byte count and each value takes two bytes (four hex
                // digits), so 010304000A0014 gives "10 20".
                int count = System.Convert.ToInt32(full.Substring(4, 2), 16) / 2;
                for (int i = 0; i < count; i++)
                {
                    result += System.Convert.ToInt32(full.Substring(6 + i * 4, 4), 16) + " ";
                }

                result = result.TrimEnd();
            }
            else if (full.StartsWith("0106"))
            {
                // Only characters 8-11 are read: 01060001000F gives 15.
                result = System.Convert.ToInt32(full.Substring(8, 4), 16).ToString();
            }
            else
            {
                result = "error";
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
