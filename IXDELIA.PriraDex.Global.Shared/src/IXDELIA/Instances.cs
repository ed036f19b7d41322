using System;
using System.Diagnostics.Contracts;
using System.Threading;
using System.Windows;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Properties;

namespace IXDELIA
{
    namespace PriraDex.Global.Shared
    {
        /// <summary>
        ///     包含存储应用程序集中的实例对象的类。
        /// </summary>
        public static class Instances
        {
            /// <summary>
            ///     获取或设置通讯适配器实例。
            /// </summary>
            [NotNull]
            public static IAdapter Adapter { get; set; }

            /// <summary>
            ///     获取或设置警告模块实例。
            /// </summary>
            public static IAlarmModule AlarmModule { get; set; }

            /// <summary>
            ///     获取或设置DI模块实例。
            /// </summary>
            public static IDiModule DiModule { get; set; }

            /// <summary>
            /// A plain static property with no change notification, so WPF bindings to it do not
            /// update when it is set. It starts false and keeps its value for the whole process.
            /// </summary>
            public static bool IsMonitorDockPanelVisible { get; set; } = false;

            /// <summary>
            ///     所有上位机软件唯一的互斥对象。
            /// </summary>
            public static Mutex PriraDexMutex { get; set; }

            /// <summary>
            ///     获取调试模式相关元素的可见性。
            /// </summary>
            public static Visibility DebugModeVisibility => Visibility.Collapsed;

            /// <summary>
            ///     获取当前设备实例。
            /// </summary>
            [NotNull]
            public static Device CurrentDevice { get; } = new Device();

            /// <summary>
            ///     获取或设置当前用户权限。
            /// </summary>
            public static Authority CurrentAuthority { get; set; } = Authority.Common;

            /// <summary>
            ///     可设置的系统可用颜色资源实例。
            /// </summary>
            public static AvailableColors AvailableColors => _availableColors ?? (_availableColors = new AvailableColors());
            private static AvailableColors _availableColors;
        }
    }

    namespace PriraDex.Global.Shared.Properties
    {
        /// <summary>
        ///     Indicates that the value of the marked element could be <c>null</c> sometimes,
        ///     (method or type) so the check for <c>null</c> is necessary before its usage.
        /// </summary>
        /// <example>
        ///     <code>
        /// [CanBeNull]
        /// public object Test()
        /// {
        ///    return null;
        /// }
        /// 
        /// public void UseTest()
        /// {
        ///    var p = Test();
        ///    var s = p.ToString();  // Warning: Possible 'System.NullReferenceException'
        /// }
        /// </code>
        /// </example>
        [AttributeUsage(
            AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
            AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface |
            AttributeTargets.GenericParameter | AttributeTargets.Class)]
        public sealed class CanBeNullAttribute : Attribute
        {
        }

        /// <summary>
        ///     Indicates that the value of the marked element can never be <c>null</c>.
        /// </summary>
        /// <example>
        ///     <code>
        /// [NotNull]
        /// public object Foo()
        /// {
        ///    return null;  // Warning: Possible 'null' assignment
        /// }
        /// </code>
        /// </example>
        [AttributeUsage(
            AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
            AttributeTargets.Delegate | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface |
            AttributeTargets.GenericParameter | AttributeTargets.Class)]
        public sealed class NotNullAttribute : Attribute
        {
        }

        /// <summary>
        ///     Indicates that the value of the marked collection elements can never be <c>null</c>.
        /// </summary>
        [AttributeUsage(
            AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
            AttributeTargets.Delegate | AttributeTargets.Field)]
        public sealed class ItemNotNullAttribute : Attribute
        {
        }

        /// <summary>
        ///     Indicates that the value of the marked collection elements could be <c>null</c> sometimes,
        ///     so the check for <c>null</c> is necessary before its usage.
        /// </summary>
        [AttributeUsage(
            AttributeTargets.Method | AttributeTargets.Parameter | AttributeTargets.Property |
            AttributeTargets.Delegate | AttributeTargets.Field)]
        public sealed class ItemCanBeNullAttribute : Attribute
        {
        }

        /// <summary>
        ///     Indicates that the members of the marked type or assembly are implicitly treated as
        ///     never being <c>null</c>.
        /// </summary>
        [AttributeUsage(AttributeTargets.Assembly |
                        AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
        public sealed class ImplicitNotNullAttribute : Attribute
        {
        }

        /// <summary>
        ///     Indicates that the marked method builds a string by a format pattern and arguments.
        /// </summary>
        [AttributeUsage(
            AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property |
            AttributeTargets.Delegate)]
        public sealed class StringFormatMethodAttribute : Attribute
        {
            /// <summary>
            ///     Specifies which parameter of an annotated method should be treated as format-string
            /// </summary>
            public StringFormatMethodAttribute([NotNull] string formatParameterName)
            {
                // Only records the parameter name. This attribute and the other annotation
                // attributes in this namespace have no behaviour, so [NotNull] on Adapter and
                // CurrentDevice is not checked at run time. Adapter stays null until assigned, and
                // the device reads in Methods depend on it.
                FormatParameterName = formatParameterName;
            }

            /// <summary>
            ///     Specifies which parameter of an annotated method should be treated as format-string
            /// </summary>
            [NotNull]
            public string FormatParameterName { get; private set; }
        }
    }
}
