/*
 * Chooses a home provider from the servo number's text: four listed numbers get
 * DefaultHomeProvider, and two get PulseHomeProvider.
 */
using IXDELIA.PriraDex.Models.Device;

namespace IXDELIA.PriraDex.Functions.Services
{
    public class HomeProviderFactory
    {
        public static IHomeProvider GetProvider(IServo servo, IAxis axis)
        {
            switch (servo.ServoNumber.ToString())
            {
                case "10_3_0":
                case "10_3_1":
                case "11_3_0":
                case "11_3_1":
                    return new DefaultHomeProvider(servo, axis);
                case "10_5_0":
                case "10_5_1":
                    return new PulseHomeProvider(servo, axis);
                default:
                    break;
            }
            // Any other servo number yields null, so callers must check the result.
            return null;
        }
    }
}
