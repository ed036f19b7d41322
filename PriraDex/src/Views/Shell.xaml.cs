/*
 * Main window that hosts two AvalonDock panes as Prism regions, adjusts the left pane's minimum
 * width to the connected device, and asks for confirmation before closing. Once loaded it
 * subscribes to ConnectEvent and fires the view model's startup command. Closing shows
 * ExitAppPopup modally and cancels unless the user confirmed.
 */
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Utility.Events;
using MahApps.Metro;
using MahApps.Metro.Controls;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Windows;
using Xceed.Wpf.AvalonDock.Themes;
using PriraDex.Views;
using Fluent;
using System.Windows.Controls;

namespace PriraDex.Views
{
    /// <summary>
    /// Interaction logic for Shell.xaml
    /// </summary>
    public partial class Shell : MetroWindow
    {
        public Shell(IRegionManager manager, IContainerProvider provider)
        {
            InitializeComponent();
            Resources.Source = new Xceed.Wpf.AvalonDock.Themes.MetroTheme().GetResourceUri();
            // Region name and manager are set in code on each pane, so modules can add views to
            // DeviceRegion and MonitorRegion through the LayoutAnchorablePane adapter.
            RegionManager.SetRegionName(AnchorablePane, "DeviceRegion");
            RegionManager.SetRegionManager(AnchorablePane, manager);
            RegionManager.SetRegionName(RightAnchorablePane, "MonitorRegion");
            RegionManager.SetRegionManager(RightAnchorablePane, manager);
            // Initial width before any connection; OnConnect replaces it.
            AnchorablePane.DockMinWidth = 310;
            _provider = provider;
            var eventAggregator = provider.Resolve<IEventAggregator>();
            Loaded += Shell_Loaded;

        }

        private void Shell_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribing before the command below means a ConnectEvent published after startup
            // reaches OnConnect.
            _provider.Resolve<IEventAggregator>().GetEvent<ConnectEvent>().Subscribe(OnConnect);
            // The Home ribbon opens the connect window on the StartupEvent this publishes.
            ((ViewModels.ShellViewModel)DataContext).OpenWindowCommand.Execute(null);

        }

        private void OnConnect(ConnectEventArgs obj)
        {
            if (obj.ConnectedServo.AxisCount == 1)
            {
                AnchorablePane.DockMinWidth = 295;
            }
            else
            {
                AnchorablePane.DockMinWidth = 320;
            }
        }

        #region Theme

        private void SetAccentTheme(AccentEnum accent)
        {
            ThemeEnum theme = ThemeEnum.BaseLight;
            MahApps.Metro.ThemeManager.ChangeAppStyle(System.Windows.Application.Current, MahApps.Metro.ThemeManager.GetAccent(accent.ToString()), MahApps.Metro.ThemeManager.GetAppTheme(theme.ToString()));
            // Both theme managers change together, as in App.SetAccentTheme, and the accent name
            // must be one that App registered.
            Fluent.ThemeManager.ChangeAppStyle(System.Windows.Application.Current, Fluent.ThemeManager.GetAccent(accent.ToString()), Fluent.ThemeManager.GetAppTheme(theme.ToString()));
        }

        private void GrayTheme_OnClick(object sender, RoutedEventArgs e)
        {
            SetAccentTheme(AccentEnum.LightLavender);
        }

        private void LightWordBlue_OnClick(object sender, RoutedEventArgs e)
        {
            SetAccentTheme(AccentEnum.MATLABBlue);
        }


        #endregion
        private IContainerProvider _provider;
        private bool _sureToExit;
        protected override void OnClosing(CancelEventArgs e)
        {
            ExitAppPopup popup = new ExitAppPopup();
            popup.ExitAppEvent += ExitAppConfirm;
            popup.Owner = this;
            // ShowDialog blocks until the popup closes, so ExitAppConfirm has already set
            // _sureToExit when it is read.
            popup.ShowDialog();
            if (_sureToExit)
            {
                base.OnClosing(e);
                
            }
            else
            {
                // Cancel, or a popup closed without a choice, keeps the window open.
                e.Cancel = true;
            }


        }
        private void ExitAppConfirm(object sender, bool e)
        {
            _sureToExit = e;
        }
    }
}
