/*
 * Wraps one resolution number, scaled by ten when read and shown unscaled as text.
 */
namespace IXDELIA.PriraDex.Functions.Models
{
    public class CompensationResolution
    {
        private readonly double value;

        public CompensationResolution(double v)
        {
            value = v;
        }
        public double Value
        {
            // Dividing by 0.1 multiplies by ten, so 2.5 reads as 25 while ToString shows 2.5um.
            get { return value / 0.1; }
        }

        public override string ToString()
        {
            return $"{value}um";
        }
    }
}
