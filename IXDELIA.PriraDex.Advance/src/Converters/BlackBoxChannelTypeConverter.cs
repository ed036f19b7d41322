using System;
using System.ComponentModel;
using System.Globalization;
using IXDELIA.PriraDex.Advance.DataModels.Models;

namespace IXDELIA.PriraDex.Advance.Converters
{
    /// <summary>
    /// Lets the property grid expand a black box channel into its own properties. The channel's
    /// row shows its display name instead of the type name.
    /// </summary>
    public class BlackBoxChannelTypeConverter : ExpandableObjectConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is BlackBoxChannel channel)
            {
                return channel.DisplayName;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
