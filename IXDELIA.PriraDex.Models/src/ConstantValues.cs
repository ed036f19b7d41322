/*
 * Holds compile-time device register addresses, default strings and font settings.
 * USBConstantValues repeats most of these member names but uses different values for the name,
 * series, status and CPLD addresses.
 */
namespace IXDELIA.PriraDex.Models
{
    public static class ConstantValues
    {
        public const uint CommunicationMaxNeighborCount = 9;

        public const uint Device_ServoNameIdAddress = 0x1000;

        #region Addresses

        /// <summary>
        /// Each axis motor name spans 21 addresses, start and end inclusive (0xE018–0xE02C). The
        /// next axis starts at the previous end + 1, so axes 0–5 cover 0xE018–0xE095 with no gaps.
        /// </summary>
        public const uint Device_Axis0MotorNameStartAddress = 0xE018;

        public const uint Device_Axis0MotorNameEndAddress = 0xE02C;

        public const uint Device_Axis1MotorNameStartAddress = 0xE02D;

        public const uint Device_Axis1MotorNameEndAddress = 0xE041;

        public const uint Device_Axis2MotorNameStartAddress = 0xE042;

        public const uint Device_Axis2MotorNameEndAddress = 0xE056;

        public const uint Device_Axis3MotorNameStartAddress = 0xE057;

        public const uint Device_Axis3MotorNameEndAddress = 0xE06B;

        public const uint Device_Axis4MotorNameStartAddress = 0xE06C;

        public const uint Device_Axis4MotorNameEndAddress = 0xE080;

        public const uint Device_Axis5MotorNameStartAddress = 0xE081;

        public const uint Device_Axis5MotorNameEndAddress = 0xE095;

        /// <summary>
        /// The servo name also spans 21 addresses, 0xE003–0xE017. It sits right after the series,
        /// sub-series and version words at 0xE000–0xE002 and right before axis 0 at 0xE018.
        /// </summary>
        public const uint Device_ServoNameStartAddress = 0xE003;

        public const uint Device_ServoNameEndAddress = 0xE017;

        public const uint Device_ServoNumberSeriesAddress = 0xE000;

        public const uint Device_ServoNumberSubSeriesAddress = 0xE001;

        public const uint Device_ServoNumberVersionAddress = 0xE002;

        public const uint Device_DspVersionAddress = 0x90E;

        public const uint Device_ServoStatusAddress = 0x901;

        public const string DefaultAdcancedUserPassword = "<ADVANCED_USER_PASSWORD>";

        public const string DefaultDeveloperPassword = "<DEVELOPER_PASSWORD>";

        public const string DefaultDatabasePassword = "<DATABASE_PASSWORD>";

        public const string MessageboxHelperTag = "PriraDexV3Tag";

        #endregion Addresses

        /// <summary>
        /// DefaultFont and DefaultFontSize are static readonly, so other assemblies read their
        /// current values at run time. The const members are instead copied into callers when those
        /// callers compile.
        /// </summary>
        public static readonly string DefaultFont = "微软雅黑";

        public static readonly double DefaultFontSize = 12;

        public const uint Device_CPLDVersionAddress = 0x30;
        public const uint AdvancedParametersPasswordAddress = 0x90D;
        public const int AdvancedParametersPassword = 0x7d8;
        public const string AbsoluteIdentifier = @"8_1006";
        /// <summary>
        /// Written in decimal: 2336 equals 0x920.
        /// </summary>
        public const uint IdrAddress = 2336;
    }

}
