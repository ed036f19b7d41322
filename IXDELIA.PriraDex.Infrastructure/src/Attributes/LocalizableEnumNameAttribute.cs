using System;
using IXDELIA.PriraDex.Models;


namespace IXDELIA.PriraDex.Infrastructure.Attributes
{
    /// <summary>
    /// 枚举本地化属性 用于处理枚举名称本地化
    /// </summary>
    public sealed class LocalizableEnumNameAttribute: Attribute
    {
        /// <summary>
        /// 枚举的显示名称
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// 初始化枚举本地化属性
        /// </summary>
        /// <param name="resourceType">资源类型</param>
        /// <param name="key">枚举在 Resource 中的资源名称</param>
        public LocalizableEnumNameAttribute(Type resourceType, string key)
        {
            // The lookup runs when reflection creates this attribute, so Name uses the culture
            // current at that moment.
            Name = Methods.FindStringFromResource(resourceType, key);
        }

        /// <summary>
        /// 初始化枚举本地化属性
        /// </summary>
        /// <param name="name">枚举显示名称</param>
        public LocalizableEnumNameAttribute(string name)
        {
            // Used as given, without any resource lookup or localization.
            Name = name;
        }
    }
}
