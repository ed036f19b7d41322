/*
 * Declares two attributes that each carry a minimum and a maximum, one with double bounds and one
 * with int bounds; the constructors store both values as given, without comparing them.
 */
using System;

namespace IXDELIA.PriraDex.Infrastructure.ToolKit.UserControls.PropertyGridEditors
{
    public class DoubleRangeAttribute : Attribute
    {
        public double Minimum { get; private set; }

        public double Maximum { get; private set; }

        public DoubleRangeAttribute(double minimum, double maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }
    }

    public class RangeAttribute : Attribute
    {
        public int Minimum { get; private set; }

        public int Maximum { get; private set; }

        public RangeAttribute(int minimum, int maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }
    }
}
