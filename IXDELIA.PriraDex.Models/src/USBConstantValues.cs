/*
 * Counterpart of ConstantValues with mostly the same member names. The series, servo name and axis
 * 0 and 1 motor name addresses form a low block starting at 0x0001, and the status and CPLD
 * addresses differ. Axes 2–5 and the remaining members repeat ConstantValues' values.
 */
namespace IXDELIA.PriraDex.Models
{
    public class USBConstantValues
    {
        public const uint CommunicationMaxNeighborCount = 9;

        public const uint Device_ServoNameIdAddress = 0x1000;

        #region Addresses

        /// <summary>
        /// Axis 0 spans 0x18–0x21 (10 addresses) and axis 1 spans 0x22–0x2C (11 addresses),
        /// directly after the servo name that ends at 0x17.
        /// </summary>
        public const uint Device_Axis0MotorNameStartAddress = 0x18;

        public const uint Device_Axis0MotorNameEndAddress = 0x21;

        public const uint Device_Axis1MotorNameStartAddress = 0x22;

        public const uint Device_Axis1MotorNameEndAddress = 0x2c;

        public const uint Device_Axis2MotorNameStartAddress = 0xE042;

        public const uint Device_Axis2MotorNameEndAddress = 0xE056;

        public const uint Device_Axis3MotorNameStartAddress = 0xE057;

        public const uint Device_Axis3MotorNameEndAddress = 0xE06B;

        public const uint Device_Axis4MotorNameStartAddress = 0xE06C;

        public const uint Device_Axis4MotorNameEndAddress = 0xE080;

        public const uint Device_Axis5MotorNameStartAddress = 0xE081;

        public const uint Device_Axis5MotorNameEndAddress = 0xE095;

        public const uint Device_ServoNameStartAddress = 0x0004;

        public const uint Device_ServoNameEndAddress = 0x0017;

        /// <summary>
        /// Series, sub-series and table version occupy 0x0001–0x0003, and the servo name follows at
        /// 0x0004–0x0017 (20 addresses).
        /// </summary>
        public const uint Device_DriveSeriesAddress = 0x0001;
        public const uint Device_DriveSubSeriesAddress = 0x0002;

        public const uint Device_TableVersionAddress = 0x0003;

        public const uint Device_DspVersionAddress = 0x90E;

        public const uint Device_ServoStatusAddress = 0xF01;

        public const string DefaultAdcancedUserPassword = "<ADVANCED_USER_PASSWORD>";

        public const string DefaultDeveloperPassword = "<DEVELOPER_PASSWORD>";

        public const string DefaultDatabasePassword = "<DATABASE_PASSWORD>";

        public const string MessageboxHelperTag = "PriraDexV3Tag";

        #endregion Addresses

        public static readonly string DefaultFont = "微软雅黑";

        public static readonly double DefaultFontSize = 12;

        public const uint Device_CPLDVersionAddress = 0x90F;
        public const uint AdvancedParametersPasswordAddress = 0x90D;
        public const int AdvancedParametersPassword = 0x7d8;
        public const string AbsoluteIdentifier = @"8_1006";
        /// <summary>
        /// Written in decimal: 2336 equals 0x920.
        /// </summary>
        public const uint IdrAddress = 2336;
    }
}
