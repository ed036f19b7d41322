/*
 * Code-behind that defers the panel view model's OnLoaded on the dispatcher at input priority,
 * once, at construction.
 */
using IXDELIA.PriraDex.Business.Alarm.ViewModels;
using System;
using System.Windows.Controls;
using System.Windows.Threading;
namespace IXDELIA.PriraDex.Business.Alarm.Views
{
    public partial class MainPanel
    {
        public MainPanel()
        {
            InitializeComponent();
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                (DataContext as MainPanelViewModel)?.OnLoaded(null);
            }));
        }
    }
}
