/*
 * Code-behind that registers its load routine as the view model's servo-connected handler and runs
 * it once. The routine defers OnLoaded on the dispatcher at input priority, so DataContext is read
 * only when it runs.
 */
using IXDELIA.PriraDex.Business.Alarm.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
namespace IXDELIA.PriraDex.Business.Alarm.Views
{
    public partial class CurrentAlarms
    {
        public CurrentAlarms()
        {
            InitializeComponent();
            CurrentAlarmsViewModel.ServoConnectedEventHandler = LoadCurrentAlarmsView;
            LoadCurrentAlarmsView(null, null);
        }
        private void LoadCurrentAlarmsView(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                (DataContext as CurrentAlarmsViewModel)?.OnLoaded();
            }));
        }
    }
}
