/*
 * Maps homing operations, including a Home_Connect command, to a second register set, and decides
 * readiness from a status register of the axis.
 */
using IXDELIA.PriraDex.Models.Device;
using System;

namespace IXDELIA.PriraDex.Functions.Services
{
    public class PulseHomeProvider : HomeProviderBase
    {
        public PulseHomeProvider(IServo servo, IAxis axis)
            : base(servo, axis)
        {

        }

        /// <summary>
        /// Commands share 0x1060 and differ by value, Home_OpStatus reads 0x1061, and Home_State
        /// keeps the default map's address.
        /// </summary>
        protected override Tuple<uint, int> GetAddressValuePair(HomeOperation operation)
            => operation switch
            {
                HomeOperation.Home_Connect => new Tuple<uint, int>(0x1060, 1),
                HomeOperation.Home_Run => new Tuple<uint, int>(0x1060, 12),
                HomeOperation.Home_Stop => new Tuple<uint, int>(0x1060, 8),
                HomeOperation.Home_ServoOn => new Tuple<uint, int>(0x1060, 2),
                HomeOperation.Home_ServoOff => new Tuple<uint, int>(0x1060, 3),
                HomeOperation.Home_Exit => new Tuple<uint, int>(0x1060, 6),
                HomeOperation.Home_OpStatus => new Tuple<uint, int>(0x1061, 0),
                HomeOperation.Home_State => new Tuple<uint, int>(5889, 0),
                _ => new Tuple<uint, int>(0, 0),
            };

        /// <summary>
        /// Reads 0x1061, the Home_OpStatus address, for this axis, waiting synchronously on the
        /// task; it is connected only when bit 0 is set, so 0x0003 passes and 0x0002 fails.
        /// </summary>
        protected override bool EnsureConnected()
        { return (_servo.MultiAxisProvider.ReadAsync(0x1061, _axis).Result & 0x0001) == 0x0001; }
    }
}
