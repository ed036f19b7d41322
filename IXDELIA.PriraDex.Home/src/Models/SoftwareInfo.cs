using System.Collections.Generic;

namespace IXDELIA.PriraDex.Home.Models
{
    /// <summary>
    /// 软件信息
    /// </summary>
    public class SoftwareInfo
    {
        /// <summary>
        /// 软件版本
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// 子版本
        /// </summary>
        public string SubVersion { get; set; }

        /// <summary>
        /// 更新时间
        /// </summary>
        public string UpdateTime { get; set; }

        /// <summary>
        /// 更新内容-中文
        /// </summary>
        public List<string> UpdateContentCN { get; set; }

        /// <summary>
        /// 更新内容-英文
        /// </summary>
        public List<string> UpdateContentEN { get; set; }
    }
}
