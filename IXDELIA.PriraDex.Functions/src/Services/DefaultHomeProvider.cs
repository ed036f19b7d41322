/*
 * Gives the shared homing base the register address and value for each homing operation, and
 * reports the connection as always ready.
 */
using IXDELIA.PriraDex.Models.Device;
using System;

namespace IXDELIA.PriraDex.Functions.Services
{
    public class DefaultHomeProvider : HomeProviderBase
    {
        public DefaultHomeProvider(IServo servo, IAxis axis)
            : base(servo, axis)
        {

        }

        /// <summary>
        /// Command operations share one address and differ only in value, the two status queries
        /// use their own addresses with value 0, and unlisted operations such as Home_Connect yield
        /// (0, 0).
        /// </summary>
        protected override Tuple<uint, int> GetAddressValuePair(HomeOperation operation)
            => operation switch
            {
                HomeOperation.Home_Run => new Tuple<uint, int>(5888, 1),
                HomeOperation.Home_Stop => new Tuple<uint, int>(5888, 4),
                HomeOperation.Home_ServoOn => new Tuple<uint, int>(5888, 2),
                HomeOperation.Home_ServoOff => new Tuple<uint, int>(5888, 3),
                HomeOperation.Home_Exit => new Tuple<uint, int>(5888, 0),
                HomeOperation.Home_OpStatus => new Tuple<uint, int>(5890, 0),
                HomeOperation.Home_State => new Tuple<uint, int>(5889, 0),
                _ => new Tuple<uint, int>(0, 0),
            };

        protected override bool EnsureConnected()
        { return true; }
    }
}
