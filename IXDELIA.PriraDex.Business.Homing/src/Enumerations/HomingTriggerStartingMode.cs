using IXDELIA.PriraDex.Global.Shared.Attributes;

namespace IXDELIA.PriraDex.Business.Homing.Enumerations
{
    /// <summary>
    /// 归零触发开始方式代码定义
    /// </summary>
    public enum HomingTriggerStartingMode
    {
        /// <summary>
        /// 无正向/反向归零动作(关闭归零功能)
        /// </summary>
        [LocalizableEnumName(typeof(Properties.Resources), "HomingFunctionDisabled")]
        HomingFunctionDisabled = 0,

        /// <summary>
        /// 来自SHOM信号的上升沿触发归零动作
        /// </summary>
        [LocalizableEnumName(typeof(Properties.Resources), "HomingTriggeredByShomSignal")]
        HomingTriggeredByShomSignal = 1
    }
}
