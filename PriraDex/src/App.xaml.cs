/*
 * Starts the WPF application under Prism with a Unity container and allows one running instance
 * per major version. OnStartup first claims a named mutex and ends the process if another instance
 * holds it. Only then does Prism's initialization run RegisterTypes, the region adapter mappings
 * and CreateShell, after which custom accents are registered and one is applied. Modules come from
 * a directory, ordered by priority, and unhandled exceptions and application exit are passed on as
 * event-aggregator events.
 */
using IXDELIA.PriraDex.Utility.Attribute;
using IXDELIA.PriraDex.Utility.Commands;
using IXDELIA.PriraDex.Utility.Converters;
using IXDELIA.PriraDex.Utility.Events;
using IXDELIA.PriraDex.Utility.Interfaces;
using IXDELIA.PriraDex.Utility.Localization;
using IXDELIA.PriraDex.Utility.Models;
using PriraDex.Adapters;
using PriraDex.Properties;
using PriraDex.Views;
using MahApps.Metro;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Prism.Regions;
using Prism.Unity;
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Markup;
using NLog;
using Xceed.Wpf.AvalonDock;
using Xceed.Wpf.AvalonDock.Layout;
using Xceed.Wpf.AvalonDock.Themes;

namespace PriraDex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App
    {
        public App()
        {

            _logger = LogManager.GetCurrentClassLogger();

            // Hooked in the constructor so exceptions from any thread, including during startup,
            // are logged and published.
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        }

        [DllImport("User32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hwnd);

        [DllImport("User32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hwnd, int cmdShow);

        private readonly Logger _logger;

        /// <summary>
        /// Set by CheckSingleton and held for the app's lifetime; RegisterTypes registers it as a
        /// container instance.
        /// </summary>
        private Mutex _mutext;

        /// <summary>
        /// Captured in RegisterTypes, which Prism calls before CreateShell uses it.
        /// </summary>
        private IContainerRegistry _register;

        public event Action Ac
        {
            add { _inner += value; }
            remove { }
        }

        private Action _inner;

        protected override void OnStartup(StartupEventArgs e)
        {
            // Must come before base.OnStartup, which starts Prism's initialization. RegisterTypes
            // reads _mutext, and a second instance exits before any container or shell is built.
            CheckSingleton();
            base.OnStartup(e);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            _logger.Error($"未知类型报警导致ESView崩溃了{e.ExceptionObject}");
            // If the thrown object is not an Exception, the published payload is null.
            Container.Resolve<IEventAggregator>().GetEvent<ExceptionEvent>().Publish(e.ExceptionObject as Exception);
        }

        public override void Initialize()
        {
            base.Initialize();
            AddAccentTheme("WordBlue");
            AddAccentTheme("IXDELIABlue");
            AddAccentTheme("MATLABBlue");
            AddAccentTheme("LightLavender");
            // Follows the AddAccentTheme calls because it looks up the custom accent by name.
            SetAccentTheme();
        }
        #region 初始化系统资源、窗口
        /// <summary>
        /// 创建主窗口
        /// </summary>
        protected override Window CreateShell()
        {
            // The primary screen's full bounds, as Windows Forms reports them, are registered
            // before Shell is resolved so anything built with it can receive them.
            var width = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
            var height = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
            ShellWindowInfo info = new ShellWindowInfo { Height = height, Width = width };
            _register.RegisterInstance(info);
            return Container.Resolve<Shell>();
        }

        /// <summary>
        /// 依赖注入系统最开始先加载的事件
        /// </summary>
        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            _register = containerRegistry;
            containerRegistry.RegisterInstance(_mutext);
            containerRegistry.RegisterInstance(Container);
            containerRegistry.Register<ISettingsService, SettingsService>();
            // Resolved once as the concrete type and registered under ILocalizationManager, so
            // later resolves share that one object.
            containerRegistry.RegisterInstance(Container.Resolve<LocalizationManager>() as ILocalizationManager);
            containerRegistry.RegisterInstance(new KeyToStringConverter(Container));
            // Any Logger injected from the container is this one named logger, not a per-class
            // logger.
            containerRegistry.RegisterInstance(LogManager.GetLogger("logfile"));
            containerRegistry.RegisterInstance(new OnDisconnectingCompositeCommand());
        }
        #endregion
        #region 初始化模块
        protected override IModuleCatalog CreateModuleCatalog()
        {
            return new PrioritizedDirectoryModuleCatalog
            {

                ModulePath = @".\Modules"
            };
        }
        #endregion


        #region Window共同部分

        protected override void ConfigureRegionAdapterMappings(RegionAdapterMappings regionAdapterMappings)
        {
            base.ConfigureRegionAdapterMappings(regionAdapterMappings);
            // Shell's two regions sit on LayoutAnchorablePane controls and depend on this mapping.
            regionAdapterMappings.RegisterMapping(typeof(DockingManager), Container.Resolve<DockingManagerRegionAdapter>());
            regionAdapterMappings.RegisterMapping(typeof(LayoutAnchorablePane), Container.Resolve<LayoutAnchorablePaneRegionAdapter>());
            regionAdapterMappings.RegisterMapping(typeof(Fluent.Ribbon), Container.Resolve<RibbonRegionAdapter>());
        }

        private void SetAccentTheme()
        {
            AccentEnum accentColor = AccentEnum.MATLABBlue;
            ThemeEnum theme = ThemeEnum.BaseLight;

            // MahApps and Fluent keep separate theme managers, so the same accent and base theme
            // are given to both.
            MahApps.Metro.ThemeManager.ChangeAppStyle(Application.Current, MahApps.Metro.ThemeManager.GetAccent(accentColor.ToString()), MahApps.Metro.ThemeManager.GetAppTheme(theme.ToString()));
            Fluent.ThemeManager.ChangeAppStyle(Application.Current, Fluent.ThemeManager.GetAccent(accentColor.ToString()), Fluent.ThemeManager.GetAppTheme(theme.ToString()));
        }

        private void AddAccentTheme(string accentName)
        {
            // The name must match a XAML file under Resources/CustomAccents in the PriraDex
            // assembly.
            MahApps.Metro.ThemeManager.AddAccent(accentName, new Uri($"pack://application:,,,/PriraDex;component/Resources/CustomAccents/{accentName}.xaml"));
            Fluent.ThemeManager.AddAccent(accentName, new Uri($"pack://application:,,,/PriraDex;component/Resources/CustomAccents/{accentName}.xaml"));
        }
        #endregion

        /// <summary>
        /// 检查程序唯一性
        /// 通过检测进程名和版号来确定已启动(解决运行在其他区域setting无法保存的问题)
        /// </summary>
        private void CheckSingleton()
        {
            var currentProcess = Process.GetCurrentProcess();
            var processName = currentProcess.ProcessName;
            var currentVersion = Assembly.GetExecutingAssembly().GetName().Version.Major;
            // One instance per major version, e.g. major version 4 gives "PriraDex_V4". Other major
            // versions can run alongside.
            var mutextName = $"PriraDex_V{currentVersion}";
            // get is false when the named mutex already exists, meaning another instance of this
            // major version is running.
            _mutext = new Mutex(true, mutextName, out bool get);
            if (!get)
            {
                var ps = Process.GetProcessesByName(processName);
                for (int i = 0; i < ps.Length; i++)
                {
                    // Skips this process and loads each other process's executable to compare
                    // major versions, so an instance of a different version is never brought
                    // forward.
                    if (ps[i].Id != currentProcess.Id && Assembly.LoadFrom(ps[i].MainModule.FileName).GetName().Version.Major == currentVersion)
                    {
                        ShowWindowAsync(ps[i].MainWindowHandle, 3);
                        SetForegroundWindow(ps[i].MainWindowHandle);
                        break;
                    }
                }

                // Exits whether or not a matching window was found.
                Environment.Exit(0);
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            // Published after base.OnExit, so Exit event handlers run first.
            Container.Resolve<IEventAggregator>().GetEvent<AppExitEvent>().Publish();
        }
    }
}
