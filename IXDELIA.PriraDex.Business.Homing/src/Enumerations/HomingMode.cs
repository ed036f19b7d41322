using IXDELIA.PriraDex.Global.Shared.Attributes;

namespace IXDELIA.PriraDex.Business.Homing.Enumerations
{
    /// <summary>
    /// 归零方式代码定义
    /// </summary>
    public enum HomingMode
    {
        /// <summary>
        /// 开始高速、低速正转进行归零
        /// </summary>
        [LocalizableEnumName(typeof(Properties.Resources), "HomingInTheForwardDirection")]
        HomingInTheForwardDirection = 0,

        /// <summary>
        /// 开始高速、低速反转进行归零
        /// </summary>
        [LocalizableEnumName(typeof(Properties.Resources), "HomingInTheReverseDirection")]
        HomingInTheReverseDirection = 1
    }
}
