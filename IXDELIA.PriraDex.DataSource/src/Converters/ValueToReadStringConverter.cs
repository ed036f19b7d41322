/*
 * Turns a bound number into readable text in the base its DataType calls for, through
 * Methods.ConvertNumberToReadableString. Binding parameter 1 expects three values: the number, the
 * DataType and a flag. Any other parameter expects four values, and the fourth is a minimum; a
 * number below it shows as empty text. ConvertBack throws.
 */
using IXDELIA.PriraDex.DataSource.Enums;
using IXDELIA.PriraDex.DataSource.Ex;
using IXDELIA.PriraDex.Models;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace IXDELIA.PriraDex.DataSource.Converters
{
    /// <summary>
    /// ValueConverter用多个元素做计算
    /// </summary>
    public class ValueToReadStringConverter : IMultiValueConverter
    {
        /// <summary>
        /// Both fields are overwritten on every four-value call and are read only within that call.
        /// </summary>
        private long defaultValue;
        private long minValue;
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if(values.All(s=>s==DependencyProperty.UnsetValue))
            {
                return string.Empty;
            }

            if (values == null)
            {
                throw new ArgumentNullException("values");
            }
            // A null binding parameter converts to 0, so it takes the four-value branch.
            if(System.Convert.ToInt32(parameter)==1)
            {
                if (values.Length != 3)
                {
                    throw new ArgumentException("The converter accept 3 parameters only.", "values");
                }
                if(values[0]==null)
                {
                    return string.Empty;
                }
            }
            else
            {
                if (values.Length != 4)
                {
                    throw new ArgumentException("The converter accept 4 parameters only.", "values");
                }
                if (values[0] == null)
                {
                    return string.Empty;
                }

                // Both values must be boxed longs; any other boxed type throws
                // InvalidCastException.
                defaultValue = (long)values[0];
                minValue = (long)values[3];
                if(defaultValue<minValue)
                {
                    return string.Empty;
                }
                
            }

            int value;
            // A number outside the int range fails this parse and throws FormatException.
            if (!int.TryParse(values[0].ToString(), out value))
            {
                throw new FormatException("The min value is not a valid number");
            }
            if (!Enum.IsDefined(typeof(DataType), values[1]))
            {
                throw new InvalidEnumArgumentException("DataType");
            }
            var dataType = (DataType)values[1];
            // A null third value passes 4 as the last argument and anything else passes 0. For
            // example, the values 10L, Hex, null and 0L give base 16 via ToBase and pass 4.
            if (values[2] == null)
            {
                return Methods.ConvertNumberToReadableString(value, dataType.ToBase(), 4);
            }
            else
            {
                return Methods.ConvertNumberToReadableString(value, dataType.ToBase(), 0);
            }
           
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }    
}
