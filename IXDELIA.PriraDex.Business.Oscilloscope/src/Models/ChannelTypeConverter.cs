using System;
using System.ComponentModel;
using System.Globalization;

namespace IXDELIA.PriraDex.Business.Oscilloscope.Models
{
  /// <summary>
  /// Lets the property grid expand a channel into its own properties; the channel's row shows its
  /// display name instead of the type name.
  /// </summary>
  public class ChannelTypeConverter : ExpandableObjectConverter
  {
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
    {
      if (destinationType == typeof(string) && value is Channel channel)
      {
        return channel.DisplayName;
      }

      return base.ConvertTo(context, culture, value, destinationType);
    }
  }
}
