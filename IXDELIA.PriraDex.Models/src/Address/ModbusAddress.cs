namespace IXDELIA.PriraDex.Models.Address
{
    /// <summary>
    /// Register addresses of a drive that differ between address tables (IServo.Address).
    /// </summary>
    public class ModbusAddress
    {
        /// <summary>
        /// Receives the user password 2008 that raises the drive's authority.
        /// </summary>
        public uint Device_UserPwdAddress { get; set; }

        /// <summary>
        /// Encoder type and resolution of axis 0 (axis 1 has them at 55 and 56).
        /// </summary>
        public uint Device_EncoderType { get; set; }

        public uint Device_EncoderResolution { get; set; }
    }
}
