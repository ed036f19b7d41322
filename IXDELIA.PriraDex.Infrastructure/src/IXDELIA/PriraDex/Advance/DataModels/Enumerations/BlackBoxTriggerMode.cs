/*
 * Lists the same integer codes as BlackBoxSampleParameters, value for value, and each again
 * carries a DescriptionAttribute text, so either type converts to the other by casting through its
 * number. The two lists differ at a few entries. Value 0 is named Any and has the English
 * description "Any", value 1 has a different member name, and the description for 3 adds a number
 * in parentheses. Code that reads descriptions therefore gets different text for those values
 * depending on which of the two types it holds.
 */
using System.ComponentModel;

namespace IXDELIA.PriraDex.Advance.DataModels.Enumerations
{
    /// <summary>
    /// Every unassigned field of this type reads as Any, because 0 is the default value of any
    /// enum.
    /// </summary>
    public enum BlackBoxTriggerMode
    {
        /// <summary>
        /// Unlike the rest of the list, this description is English text identical to the member
        /// name.
        /// </summary>
        [Description("Any")]
        Any = 0, // 无触发器
        [Description("编码器反馈超差触发")]
        Paracorrupt = 1,
        /// <summary>
        /// The parenthesised number is only part of the display text, and the enum value stays 3,
        /// with no member declared for 2.
        /// </summary>
        [Description("电机超速（3000）")]
        MotorOverSpeed = 3,
        [Description("过载负荷")]
        Overload = 4,
        [Description("位置偏差计数器(静态)过大触发器")]
        PositiondevCountOver = 5,
        [Description("位置偏差溢出")]
        PositiondevPulseOver = 6,
        [Description("电子齿轮倍数超上下限/脉冲频率超限")]
        EletronicGearOrPulseFre = 7,
        [Description("一路电流检测异常")]
        FirChannCurrentFaulty = 8,
        [Description("二路电流检测异常")]
        SecChannCurrentFaulty = 9,
        // 驱动器单元
        [Description("过流")]
        Overcurrent = 18,
        /// <summary>
        /// As in the sample list, the codes jump from 9 to 18 just above, so 10 through 17 are
        /// undeclared.
        /// </summary>
        [Description("过电压")]
        Overvoltage = 19,
        [Description("欠电压")]
        Undervoltage = 20,
        [Description("再生电阻过载")]
        Theregenerationresistanceisdamaged = 21,
        [Description("再生异常")]
        Abnormalregeneration = 22,
        [Description("模块过热")]
        Moduleoverheating = 24,
        [Description("充电限流电阻过载")]
        Overloadofchargingresistor = 26,
        [Description("DB制动电路损坏")]
        DBbrakingcircuitisdamaged = 27,
        [Description("温度传感器异常")]
        Tempsensordisconnection = 29,
        [Description("主回路充电异常")]
        Mainelectricchargingcircuitfault = 30,
        [Description("对地短路")]
        Shortcircuittoground = 31,
        [Description("主回路供电缺相")]
        Phaselossofmaincircuitpowerline = 32,
        [Description("主回路输出异常，连线错误")]
        Maincircuitpowerwiringerror = 36,
        // 驱动器内核
        [Description("面板通讯超时")]
        Controlpanelcommunicationtimeout = 55,
        /// <summary>
        /// Inside this group the values start at 55 and then continue at 66, so the numbers between
        /// them have no member.
        /// </summary>
        [Description("伺服单元和伺服电了功率不匹配")]
        Motorpowerdoesnotmatchdriverpower = 66,
        [Description("编码器类型选择错误")]
        Wrongencodertype = 67,
        [Description("绝对值编码器多圈数据错误")]
        Multiturndataerror = 69,
        [Description("绝对值编码器圈数溢出")]
        Multiturndataoverflow = 70,
        [Description("电池电压偏低警告")]
        Batteryvoltageofabsoluteencoderistoolow = 71,
        [Description("电池电压过低")]
        Absoluteencoderbatteryvoltageundervoltage = 72,
        [Description("编码器电源电压偏低")]
        Multiturnorsingleturndataabnormalityisdetected = 73,
        [Description("编码器温度过高")]
        Encodertemperatureistoohigh = 74,
        [Description("编码器断线")]
        Encoderdisconnection = 80,
        [Description("绝对值编码器超速")]
        Absoluteencoderoverspeeddetection = 81,
        [Description("编码器内部错误")]
        Internalerrorofencoder = 82,
        [Description("编码器单圈信息错误")]
        Encodersingleturninformationerror = 83,
        [Description("编码器控制域内校验位和截止位内错误")]
        Errorincheckbitandcutoffbitinencodercontroldomain = 84,
        [Description("编码器Z相信息为空或错误")]
        EncoderzoneIphaseinformationisnullorerror = 88,
        [Description("编码器电机体其他信息为空或错误")]
        Encodermotorbodyandotherinformationareemptyorwrong = 89,
        /// <summary>
        /// 101 is the only member between 89 and 112, the start of the next run of consecutive
        /// codes.
        /// </summary>
        [Description("位置指令超范围告警")]
        Positionoverflowalarm = 101,
        [Description("DC超时错误")]
        DCsynchronizationerror = 112,
        [Description("SM事件同步事件过早")]
        SMEventsynchronizationeventtooearly = 113,
        [Description("EtherCAT处理器内部错误")]
        EtherCATprocessorinternalerror = 115,
        [Description("设置位置立体差补算法周期出错")]
        ErrorinsettingcycleinpositionCubicinterpolationalgorithm = 116,
        [Description("设置同步周期出错")]
        Errorinsynchronizationcyclesetting = 117,
        [Description("PPPV模式下加速度对象被设为0")]
        Accelerationobjectissetto0inPPPVmode = 118,
        [Description("OP模式过程数据看门狗通讯超时")]
        OPmodeprocessdatawatchdogcommunicationtimeout = 119,
        // 保护功能
        [Description("电机绕组或引线错误(针对永磁电机U,V,W相断线或未接线)Motor")]
        MotorUVWwiringerror = 129,
        [Description("驱动器类型配置错&电机类型不匹配")]
        Motortypemismatch = 130,
        /// <summary>
        /// The trailing comma after 240 is legal C# and adds no member, so 240 stays the largest
        /// value.
        /// </summary>
        [Description("电机运转异常")]
        Abnormalmotoroperation = 131,
        // 驱动器内核
        [Description("程序内部逻辑异常")]
        Programinternallogicexception = 240,
    }
}
