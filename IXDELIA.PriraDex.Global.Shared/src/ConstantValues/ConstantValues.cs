/*
 * Holds shared constants: register addresses on the servo device, default UI font values, and
 * password and tag strings. The name addresses form one block from 0xE000 to 0xE095. Series,
 * sub-series and version sit at 0xE000 to 0xE002. The servo name range and the six axis motor name
 * ranges follow, each start one past the previous end. Font values are read from freshly built WPF
 * Label instances, while every other member is a compile-time const.
 */
namespace IXDELIA.PriraDex.Global.Shared.ConstantValues
{
    using System.Windows;
    using System.Windows.Controls;

    public static class ConstantValues
    {
        public const uint CommunicationMaxNeighborCount = 9;

        /// <summary>
        /// Each of these two fields builds its own Label during type initialization, and WPF
        /// controls can only be constructed on an STA thread. The first use of a static field here
        /// must therefore happen on such a thread, or the Label constructor throws.
        /// </summary>
        public static readonly string DefaultFont = new Label().FontFamily.ToString();

        public static readonly double DefaultFontSize = new Label().FontSize;

        /// <summary>
        /// 表示地址为4096的值包含伺服系列，子系列以及版本号
        /// </summary>
        public const uint Device_ServoNameIdAddress = 0x1000;

        /// <summary>
        /// 0号轴伺服名称起始地址，结束地址
        /// </summary>
        public const uint Device_Axis0MotorNameStartAddress = 0xE018;
        /// <summary>
        /// 0xE018 through 0xE02C lies 0x14 (20) addresses past the start, 21 counting both ends,
        /// and the axis 1 range begins at 0xE02D, one past this end.
        /// </summary>
        public const uint Device_Axis0MotorNameEndAddress = 0xE02C;

        /// <summary>
        /// 1号轴伺服名称起始地址，结束地址
        /// </summary>
        public const uint Device_Axis1MotorNameStartAddress = 0xE02D;
        public const uint Device_Axis1MotorNameEndAddress = 0xE041;

        /// <summary>
        /// 2号轴伺服名称起始地址，结束地址
        /// </summary>
        public const uint Device_Axis2MotorNameStartAddress = 0xE042;
        public const uint Device_Axis2MotorNameEndAddress = 0xE056;

        /// <summary>
        /// 3号轴伺服名称起始地址，结束地址
        /// </summary>
        public const uint Device_Axis3MotorNameStartAddress = 0xE057;
        public const uint Device_Axis3MotorNameEndAddress = 0xE06B;

        /// <summary>
        /// 4号轴伺服名称起始地址，结束地址
        /// </summary>
        public const uint Device_Axis4MotorNameStartAddress = 0xE06C;
        public const uint Device_Axis4MotorNameEndAddress = 0xE080;

        /// <summary>
        /// 5号轴伺服名称起始地址，结束地址
        /// </summary>
        public const uint Device_Axis5MotorNameStartAddress = 0xE081;
        /// <summary>
        /// Axis 5 closes the block at 0xE095; the six axis ranges run back to back from 0xE018 in
        /// steps of 0x15.
        /// </summary>
        public const uint Device_Axis5MotorNameEndAddress = 0xE095;

        /// <summary>
        /// 伺服型号的起始地址和结束地址
        /// </summary>
        public const uint Device_ServoNameStartAddress = 0xE003;
        /// <summary>
        /// Ends at 0xE017 so the axis 0 motor name range can start at 0xE018 directly after it.
        /// </summary>
        public const uint Device_ServoNameEndAddress = 0xE017;

        /// <summary>
        /// 伺服型号中的系列
        /// </summary>
        public const uint Device_ServoNumberSeriesAddress = 0xE000;

        /// <summary>
        /// 伺服型号中的子系列
        /// </summary>
        public const uint Device_ServoNumberSubSeriesAddress = 0xE001;

        /// <summary>
        /// 伺服型号中的版本号
        /// </summary>
        public const uint Device_ServoNumberVersionAddress = 0xE002;

        /// <summary>
        /// 伺服的版本号地址，用来判断伺服是否连接本系统
        /// </summary>
        public const uint Device_DspVersionAddress = 0x90E;

        /// <summary>
        /// 伺服状态地址，用来判断伺服的连接状态
        /// </summary>
        public const uint Device_ServoStatusAddress = 0x901;

        /// <summary>
        /// 高级参数密码地址
        /// </summary>
        public const uint AdvancedParametersPasswordAddress = 0x90D;

        /// <summary>
        /// 密码是否正确
        /// </summary>
        public const int AdvancedParametersPassword = 2008;
        public const string DefaultAdcancedUserPassword = "<ADVANCED_USER_PASSWORD>";
        public const string DefaultDeveloperPassword = "<DEVELOPER_PASSWORD>";
        public const string DefaultDatabasePassword = "<DATABASE_PASSWORD>";
        public const string MessageboxHelperTag = "PriraDexV3Tag";

        /// <summary>
        /// CPLD版本号地址
        /// </summary>
        public const uint Device_CPLDVersionAddress = 0x90F;

        /// <summary>
        /// 快速SDO读写使用的地址
        /// </summary>
        public const uint IdrAddress = 0x920;

        /// <summary>
        /// 速度反馈的地址，低16位，高16位
        /// </summary>
        public const uint SpeedFeedbackAdvancedLow16BitAddress = 0x924;
        /// <summary>
        /// The halves are not adjacent: the low halves sit at 0x924 and 0x925, the high halves at
        /// 0x929 and 0x92A, each pair five addresses apart.
        /// </summary>
        public const uint SpeedFeedbackAdvancedHigh16BitAddress = 0x929;

        /// <summary>
        /// 速度指令高度版的地址，低16，高16
        /// </summary>
        public const uint SpeedSettingAdvancedLow16BitAddress = 0x925;
        public const uint SpeedSettingAdvancedHigh16BitAddress = 0x92A;
    }
}
