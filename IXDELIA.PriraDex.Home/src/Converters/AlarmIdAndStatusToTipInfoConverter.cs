/*
 * Builds the tooltip text for a multi-binding from three values: a working id, an alarm id and a
 * connection state, in that order. Any parse failure or missing value yields an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace IXDELIA.PriraDex.Home.Converters
{
    public class AlarmIdAndStatusToTipInfoConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                int woringid = int.Parse(values[0].ToString());
                int alamid = int.Parse(values[1].ToString());
                string state = values[2].ToString();
                if (woringid == 0 && state == "Connected")
                {
                    return "None";
                }
                if (woringid == -1 && state == "Connected")
                {
                    return "None";
                }
                if (state == "PanelOp")
                {
                    return "PanelOp";
                }
                // Both ids print as two-digit uppercase hex. Working id 10 with alarm id 3 gives
                // "A.0A.03", and alarm id 0 gives "A.0A.00". A negative alarm id drops the suffix,
                // giving "A.0A".
                if (woringid != 0 && state == "Connected")
                {
                    string suffix = alamid >= 0 ? $".{alamid:X2}" : string.Empty;
                    return $"A.{woringid:X2}" + suffix;
                }

                // Only reached for states other than Connected and PanelOp; Offline matches in any
                // letter case.
                if (state.ToLower() == "Offline".ToLower())
                {
                    return "Offline - ";
                }

            }
            catch
            {

            }
            return "";
        }


        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
