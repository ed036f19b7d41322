using IXDELIA.PriraDex.Global.Shared.Attributes;

namespace IXDELIA.PriraDex.Business.Homing.Enumerations
{
    /// <summary>
    /// 再一次归零搜索Z脉冲方式代码定义
    /// </summary>
    public enum SearchCPulseMode
    {
        /// <summary>
        /// 离开当前位置，以低的速度向HomingMode指定的方向运动，搜索到Z脉冲，才完成归零
        /// </summary>
        [LocalizableEnumName(typeof(Properties.Resources), "ReturnToSearchCPulseWhenHoming")]
        ReturnToSearchCPulseWhenHoming = 0,

        /// <summary>
        /// 以当前位置，直接以搜索Z脉冲的方向和速度，搜索到Z脉冲，才完成归零
        /// </summary>
        [LocalizableEnumName(typeof(Properties.Resources), "DirectlySearchCPulseWhenHoming")]
        DirectlySearchCPulseWhenHoming = 1
    }
}
