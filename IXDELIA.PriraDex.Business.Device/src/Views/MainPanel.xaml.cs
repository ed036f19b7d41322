/*
 * Code-behind for the device main panel that, on application exit, disposes the data contexts of
 * its device info and feature tree views.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using IXDELIA.PriraDex.Business.Device.Views;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Interfaces;

namespace IXDELIA.PriraDex.Business.Device.Views
{
    /// <summary>
    ///     MainPanel.xaml 的交互逻辑
    /// </summary>
    public partial class MainPanel
    {
        public MainPanel()
        {
            InitializeComponent();
            Events.ApplicationExitEvent += Ui_ApplicationExitEvent;
        }

        /// <summary>
        /// A data context that is null or not an IViewModel is skipped by the as-cast and
        /// null-conditional call.
        /// </summary>
        private void Ui_ApplicationExitEvent(object sender, EventArgs e)
        {
            (DeviceInfo.DataContext as IViewModel)?.Dispose();
            (FeaturesTree.DataContext as IViewModel)?.Dispose();
        }
    }
}
