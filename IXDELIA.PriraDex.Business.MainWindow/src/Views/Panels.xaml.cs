/*
 * Hosts a docking layout with a device panel and a monitor panel and lets the shared Events class
 * drive their visibility, where true shows a panel and false hides it. When a user hides or closes
 * a panel, the handlers report it back through Events. Before a close, they remember the layout
 * content holding that panel's view. If a later Show throws, that saved content is put back as the
 * first document tab and made active. Any layout update brings the main window back to the
 * foreground, and after construction the document pane group is handed to the view model.
 */
using IXDELIA.PriraDex.Business.Device.Views;
using IXDELIA.PriraDex.Business.MainWindow.Models;
using IXDELIA.PriraDex.Business.MainWindow.ViewModels;
using Xceed.Wpf.AvalonDock.Layout;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Threading;
using NLog;

namespace IXDELIA.PriraDex.Business.MainWindow.Views
{
    /// <summary>
    /// Interaction logic for Panels.xaml
    /// </summary>
    public partial class Panels : UserControl
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Set by DeviceDockPanel_OnClosing to the content whose Content is the device MainPanel,
        /// and reinserted only when showing the device panel fails.
        /// </summary>
        private LayoutContent _deviceLayoutContent;
        /// <summary>
        /// Set by MonitorDockPanel_OnClosing for the monitor view and used in the same way by the
        /// monitor toggle.
        /// </summary>
        private LayoutContent _monitorLayoutContent;

        public Panels()
        {
            InitializeComponent();
            MonitorDockPanel.Hide();
            Events.ToggleDeviceDockPanelVisibilityEvent += ToggleDeviceDockPanelVisibilityEvent;
            Events.ToggleMonitorDockPanelVisibilityEvent += ToggleMonitorDockPanelVisibilityEvent;
            // Both the layout's own updates and the shared UpdateLayoutEvent call Layout_Updated,
            // which reactivates the main window.
            DockingManager.Layout.Updated += Layout_Updated;
            IXDELIA.PriraDex.Global.Shared.Events.UpdateLayoutEvent += Layout_Updated;
            // This work is queued at Input priority so it runs after the constructor returns. If
            // the DataContext is not a PanelsViewModel by then, the pane group is never handed
            // over.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                var panelsViewModel = DataContext as PanelsViewModel;
                if (panelsViewModel != null)
                {
                    panelsViewModel.Model.LayoutDocumentPaneGroup = LayoutDocumentPaneGroup;
                }
            }));
        }

        private void Layout_Updated(object sender, EventArgs e)
        {
            // The main window is reactivated only while Application.Current has one set.
            if (Application.Current.MainWindow!=null)
            {
                Application.Current.MainWindow.Activate();
            }
        }

        private void ToggleMonitorDockPanelVisibilityEvent(object sender, bool e)
        {
            if (e)
            {
                try
                {
                    // If Show throws, the content saved when the panel was closed is inserted as
                    // the first document tab. When nothing was saved, the panel is not restored.
                    MonitorDockPanel.Show();
                }
                catch (System.Exception)
                {
                    try
                    {
                        if (_monitorLayoutContent!=null)
                        {
                            this.LayoutDocumentPane.InsertChildAt(0,_monitorLayoutContent);
                            // Index 0 is where the saved content was just inserted, so this
                            // activates the restored tab.
                            this.LayoutDocumentPane.Children.First().IsActive = true;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Logger.Error($"Open MonitorDockPanel as LayoutDocumentPane Child failed:{ex.Message} | {ex.StackTrace}");
                    }
                }
            }
            else
            {
                // Hide 方法会保存隐藏前的可见状态和位置等
                try
                {
                    MonitorDockPanel.Hide();
                }
                catch (System.Exception ex)
                {
                    Logger.Error($"Hide MonitorDockPanel failed:{ex.Message} | {ex.StackTrace}");
                }
            }

        }

        private void ToggleDeviceDockPanelVisibilityEvent(object sender, bool e)
        {
            if (e)
            {
                try
                {
                    // This uses the same fallback as the monitor toggle, drawing on the content
                    // saved by DeviceDockPanel_OnClosing.
                    DeviceDockPanel.Show();
                }
                catch (System.Exception)
                {
                    try
                    {
                        if (_deviceLayoutContent != null)
                        {
                            this.LayoutDocumentPane.InsertChildAt(0, _deviceLayoutContent);
                            this.LayoutDocumentPane.Children.First().IsActive = true;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Logger.Error($"Open DeviceDockPanel as a LayoutDocumentPane Child failed:{ex.Message} | {ex.StackTrace}");
                    }
                }
            }
            else
            {
                // Hide 方法会保存隐藏前的可见状态和位置等
                try
                {
                    DeviceDockPanel.Hide();
                }
                catch (System.Exception ex)
                {
                    Logger.Error($"Hide DeviceDockPanel failed:{ex.Message} | {ex.StackTrace}");
                }
            }
        }


        /// <summary>
        /// The hide is passed on to Events so listeners learn the panel is out of view, and the
        /// CancelEventArgs is left untouched, so hiding goes ahead.
        /// </summary>
        private void DeviceDockPanel_OnHiding(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Events.HideDeviceDockPanel(this);
        }

        private void MonitorDockPanel_OnHiding(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Events.HideMonitorDockPanel(this);
        }

        private void DeviceDockPanel_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Every document pane in the group is searched for content holding the device
            // MainPanel. Because break ends only the inner loop, the search goes on in later panes
            // and the last match is the one kept.
            foreach (ILayoutDocumentPane child in LayoutDocumentPaneGroup.Children)
            {
                LayoutDocumentPane pane = child as LayoutDocumentPane;
                if (pane != null)
                {
                    foreach (LayoutContent viewerInPane in pane.Children)
                    {
                        if (viewerInPane.Content is MainPanel)
                        {
                            _deviceLayoutContent = viewerInPane;
                            break;
                        }
                    }
                }
            }
            // A close is reported the same way as a hide, because the panel also leaves view, and
            // the close itself is not cancelled.
            Events.HideDeviceDockPanel(this);
        }

        private void MonitorDockPanel_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            foreach (ILayoutDocumentPane child in LayoutDocumentPaneGroup.Children)
            {
                LayoutDocumentPane pane = child as LayoutDocumentPane;
                if (pane != null)
                {
                    foreach (LayoutContent viewerInPane in pane.Children)
                    {
                        // The name is fully qualified because a bare MainPanel here would resolve
                        // to the device view brought in by the using directives.
                        if (viewerInPane.Content is IXDELIA.PriraDex.Business.Monitor.Views.MainPanel)
                        {
                            _monitorLayoutContent = viewerInPane;
                            break;
                        }
                    }
                }
            }
            Events.HideMonitorDockPanel(this);
        }
    }
}
