using System;
using System.ComponentModel;
using System.Globalization;

namespace IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.SavedLinesViewer.PropertyGridModel
{
    /// <summary>
    /// Lets the property grid expand a curve into its own properties. The row of the curve shows
    /// no text of its own (its name is already the row label), instead of the type name.
    /// </summary>
    public class CurveTypeConverter : ExpandableObjectConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Curve)
            {
                return string.Empty;
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
