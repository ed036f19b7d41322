/*
 * Exposes localized strings as static properties, each one a lookup by its own name in a single
 * resource set embedded in this assembly. One ResourceManager is created on first use and reused
 * for every later lookup. Every property passes the culture held in Culture, so setting Culture
 * once changes the language of all later reads. When Culture is left null, lookups follow the
 * current thread's UI culture.
 */
namespace IXDELIA.PriraDex.Business.Jog.Properties
{
    /// <summary>
    ///   一个强类型的资源类，用于查找本地化的字符串等。
    /// </summary>
    // 此类是由 StronglyTypedResourceBuilder
    // 类通过类似于 ResGen 或 Visual Studio 的工具自动生成的。
    // 若要添加或移除成员，请编辑 .ResX 文件，然后重新运行 ResGen
    // (以 /str 作为命令选项)，或重新生成 VS 项目。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources
    {
        /// <summary>
        /// Cached manager; it stays null until ResourceManager is first read and is then reused for
        /// every lookup.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        /// Culture override passed to every GetString call below; null means the thread's
        /// CurrentUICulture decides.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;

        /// <summary>
        /// The constructor is internal, so code outside this assembly cannot create instances;
        /// every other member is static.
        /// </summary>
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        /// <summary>
        ///   返回此类使用的缓存的 ResourceManager 实例。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                // The manager is created only on the first read; later reads return the stored
                // instance.
                if(object.ReferenceEquals(resourceMan, null))
                {
                    // The base name must match the embedded resource's full name, namespace plus
                    // Resources, or lookups throw MissingManifestResourceException; the assembly
                    // given is the one that holds this type.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("IXDELIA.PriraDex.Business.Jog.Properties.Resources",
                        typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   使用此强类型资源类，为所有资源查找
        ///   重写当前线程的 CurrentUICulture 属性。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                // Affects every later property read, since all of them pass resourceCulture; it
                // does not change the thread's CurrentUICulture.
                resourceCulture = value;
            }
        }

        /// <summary>
        /// Each property below passes its own name as the key; if the key is missing from the
        /// chosen culture and its fallbacks, GetString returns null rather than throwing.
        /// </summary>
        public static string Cancel
        {
            get
            {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }

        public static string CurrentSpeedFeedback
        {
            get
            {
                return ResourceManager.GetString("CurrentSpeedFeedback", resourceCulture);
            }
        }

        /// <summary>
        /// Shown both when parameter initialization fails on load and when reading parameters
        /// throws a DataException.
        /// </summary>
        public static string DatabaseError
        {
            get
            {
                return ResourceManager.GetString("DatabaseError", resourceCulture);
            }
        }

        public static string DeviceIsServoOn
        {
            get
            {
                return ResourceManager.GetString("DeviceIsServoOn", resourceCulture);
            }
        }

        /// <summary>
        /// Shown by the jog view model when reading parameters throws an IOException.
        /// </summary>
        public static string FailedToReadParameters
        {
            get
            {
                return ResourceManager.GetString("FailedToReadParameters", resourceCulture);
            }
        }

        public static string FailedToServoOff
        {
            get
            {
                return ResourceManager.GetString("FailedToServoOff", resourceCulture);
            }
        }

        public static string FailedToServoOn
        {
            get
            {
                return ResourceManager.GetString("FailedToServoOn", resourceCulture);
            }
        }

        public static string FailedToStartForwardRun
        {
            get
            {
                return ResourceManager.GetString("FailedToStartForwardRun", resourceCulture);
            }
        }

        public static string FailedToStartReverseRun
        {
            get
            {
                return ResourceManager.GetString("FailedToStartReverseRun", resourceCulture);
            }
        }

        public static string FailedToStopForwardRun
        {
            get
            {
                return ResourceManager.GetString("FailedToStopForwardRun", resourceCulture);
            }
        }

        public static string FailedToStopReverseRun
        {
            get
            {
                return ResourceManager.GetString("FailedToStopReverseRun", resourceCulture);
            }
        }

        public static string FailedToWriteParameters
        {
            get
            {
                return ResourceManager.GetString("FailedToWriteParameters", resourceCulture);
            }
        }

        public static string ForwardRun
        {
            get
            {
                return ResourceManager.GetString("ForwardRun", resourceCulture);
            }
        }

        /// <summary>
        /// Used as the caption of all but one message box in the jog view model; the multi-axis
        /// selection prompt uses a fixed caption instead.
        /// </summary>
        public static string Jog
        {
            get
            {
                return ResourceManager.GetString("Jog", resourceCulture);
            }
        }

        public static string JogWarningDetail
        {
            get
            {
                return ResourceManager.GetString("JogWarningDetail", resourceCulture);
            }
        }

        /// <summary>
        /// Shown as an Ok/Cancel prompt when more than one axis ends up selected; Cancel drops back
        /// to the single clicked axis.
        /// </summary>
        public static string MultiAxisSelectTip
        {
            get
            {
                return ResourceManager.GetString("MultiAxisSelectTip", resourceCulture);
            }
        }

        public static string Ok
        {
            get
            {
                return ResourceManager.GetString("Ok", resourceCulture);
            }
        }

        public static string Operation
        {
            get
            {
                return ResourceManager.GetString("Operation", resourceCulture);
            }
        }

        public static string ReverseRun
        {
            get
            {
                return ResourceManager.GetString("ReverseRun", resourceCulture);
            }
        }

        public static string SelectAxisTip
        {
            get
            {
                return ResourceManager.GetString("SelectAxisTip", resourceCulture);
            }
        }

        public static string ServoOff
        {
            get
            {
                return ResourceManager.GetString("ServoOff", resourceCulture);
            }
        }

        public static string ServoOn
        {
            get
            {
                return ResourceManager.GetString("ServoOn", resourceCulture);
            }
        }

        /// <summary>
        /// Shown before servo on when the device reports main power not connected; the user may
        /// still choose to continue.
        /// </summary>
        public static string ServoUnConnectMainPower
        {
            get
            {
                return ResourceManager.GetString("ServoUnConnectMainPower", resourceCulture);
            }
        }

        public static string Setting
        {
            get
            {
                return ResourceManager.GetString("Setting", resourceCulture);
            }
        }

        public static string Speed
        {
            get
            {
                return ResourceManager.GetString("Speed", resourceCulture);
            }
        }
    }
}
