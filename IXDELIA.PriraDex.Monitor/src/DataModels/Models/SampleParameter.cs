using IXDELIA.PriraDex.Models;
using System.ComponentModel;

namespace IXDELIA.PriraDex.Monitor.DataModels.Models
{
    /// <summary>
    /// 样值参数
    /// </summary>
    public enum SampleParameter
    {
        /// <summary>
        /// 返回速度（RPM）
        /// </summary>
        [Description("SampleParameter_SpeedFeedbackRoundPerMinute")]
        SpeedFeedbackRoundPerMinute,

        /// <summary>
        /// 速度给定值（rpm）
        /// </summary>
        [Description("SampleParameter_SpeedGivenRoundPerMinute")]
        SpeedGivenRoundPerMinute,

        /// <summary>
        /// 转矩输入（T%）
        /// </summary>
        [Description("SampleParameter_InputTorquePercent")]
        InputTorquePercent,

        /// <summary>
        /// 内部转矩給定（T%）
        /// </summary>
        [Description("SampleParameter_InternalTorqueReferencePercent")]
        InternalTorqueReferencePercent,

        /// <summary>
        /// 当前位置（低位）
        /// </summary>
        [Description("SampleParameter_CurrentPositionLowOrder")]
        CurrentPositionLowOrder,

        /// <summary>
        /// 当前位置（高位）
        /// </summary>
        [Description("SampleParameter_CurrentPositionHighOrder")]
        CurrentPositionHighOrder,

        /// <summary>
        /// 误差脉冲计数器（低位）
        /// </summary>
        [Description("SampleParameter_ErrorPulseCounterLowOrder")]
        ErrorPulseCounterLowOrder,

        /// <summary>
        /// 误差脉冲计数器（高位）
        /// </summary>
        [Description("SampleParameter_ErrorPulseCounterHighOrder")]
        ErrorPulseCounterHighOrder,

        /// <summary>
        /// 脉冲给定计数器（低位）
        /// </summary>
        [Description("SampleParameter_PulsesGivenLowOrder")]
        PulsesGivenLowOrder,

        /// <summary>
        /// 脉冲给定计数器（高位）
        /// </summary>
        [Description("SampleParameter_PulsesGivenHighOrder")]
        PulsesGivenHighOrder,

        /// <summary>
        /// Lqr
        /// </summary>
        [Description("SampleParameter_Lqr")]
        Lqr,

        /// <summary>
        /// Lq
        /// </summary>
        [Description("SampleParameter_Lq")]
        Lq,

        /// <summary>
        /// Lu
        /// </summary>
        [Description("SampleParameter_Lu")]
        Lu,

        /// <summary>
        /// Lv
        /// </summary>
        [Description("SampleParameter_Lv")]
        Lv,

        /// <summary>
        /// Ldr
        /// </summary>
        [Description("SampleParameter_Ldr")]
        Ldr,

        /// <summary>
        /// Ld
        /// </summary>
        [Description("SampleParameter_Ld")]
        Ld,

        /// <summary>
        /// Ud
        /// </summary>
        [Description("SampleParameter_Ud")]
        Ud,

        /// <summary>
        /// Uq
        /// </summary>
        [Description("SampleParameter_Uq")]
        Uq,

        /// <summary>
        /// 返回速度（0.1rpm）
        /// </summary>
        [Description("SampleParameter_SpeedFeedbackOneTenthRoundPerMinute")]
        SpeedFeedbackOneTenthRoundPerMinute,

        /// <summary>
        /// 速度给定值(0.1rpm)
        /// </summary>
        [Description("SampleParameter_SpeedGivenOneTenthRoundPerMinute")]
        SpeedGivenOneTenthRoundPerMinute
    }
}
