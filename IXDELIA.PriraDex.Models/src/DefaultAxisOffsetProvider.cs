/*
 * Maps a parameter address onto an axis. A multi-axis servo adds AddressOffset times the axis
 * number (0x2000 + 0x100 × 2 = 0x2200); otherwise the address passes through unchanged.
 */
using IXDELIA.PriraDex.Models.Device;

namespace IXDELIA.PriraDex.Models
{
    public class DefaultAxisOffsetProvider : IAxisOffsetProvider
    {
        public uint OffsetAddress(IServo servo, uint rowAddress, IAxis axis)
        {
            if (axis == null || servo == null || !servo.SupportMultiAxies)
            {
                return rowAddress;
            }

            uint limitAddress = servo.ServoConfig.MotorConfiguration.AddressOffset;

            return rowAddress + (limitAddress * axis.AxisNumber);
        }
    }
}
