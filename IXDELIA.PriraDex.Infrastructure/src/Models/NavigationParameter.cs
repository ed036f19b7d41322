using Prism.Regions;
using System;

namespace IXDELIA.PriraDex.Infrastructure.Models
{
   /// <summary>
   /// A new instance targets "ContentRegion" with RequireServo true. TargetType, Parameters and the
   /// messages stay null until set.
   /// </summary>
   public class NavigationParameter
    {
        /// <summary>
        /// 导航区域
        /// </summary>
        public string RegionName { get; set; } = "ContentRegion";

        /// <summary>
        /// 需要连接伺服
        /// </summary>
        public bool RequireServo { get; set; } = true;

        /// <summary>
        /// 目标视图类型
        /// </summary>
        public Type TargetType { get; set; }
        /// <summary>
        /// 导航参数
        /// </summary>
        public NavigationParameters Parameters { get; set; }
        /// <summary>
        /// 提示信息
        /// </summary>
        public string NotifyMessage { get; set; }

        /// <summary>
        /// 命令标题
        /// </summary>
        public string TitleMessage { get; set; }
    }
}
