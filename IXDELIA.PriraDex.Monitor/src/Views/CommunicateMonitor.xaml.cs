/*
 * Code-behind for a communication monitor user control that holds no logic beyond loading its
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;
using IXDELIA.PriraDex.Monitor.ViewModels;
using Xceed.Wpf.Toolkit.PropertyGrid.Attributes;

namespace IXDELIA.PriraDex.Monitor.Views
{
    /// <summary>
    /// CommunicateMonitor.xaml 的交互逻辑
    /// </summary>
    public partial class CommunicateMonitor : UserControl
    {
        public CommunicateMonitor()
        {
            InitializeComponent();
        }
    }
}
