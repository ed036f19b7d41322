/*
 * Code-behind for the history grid. It numbers row headers and, on each load, clears the grouping
 * on the grid's collection view source before handing it to the view model. It then defers
 * OnLoaded on the dispatcher. The load runs once before being registered as the servo-connected
 * handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using IXDELIA.PriraDex.Business.Alarm.Converters;
using IXDELIA.PriraDex.Business.Alarm.ViewModels;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
namespace IXDELIA.PriraDex.Business.Alarm.Views
{
    public partial class HistoryAlarms
    {
        public HistoryAlarms()
        {
            InitializeComponent();
            LoadHistoryAlarmsView(null, null);
            HistoryAlarmsViewModel.ServoConnectedEventHandler = LoadHistoryAlarmsView;
        }
        private void DataGrid_OnLoadingRow(object sender, DataGridRowEventArgs e)
        {
            // Row indexes start at zero, so the first row is headed "1".
            e.Row.Header = (e.Row.GetIndex() + 1).ToString();
        }
        private void LoadHistoryAlarmsView(object sender, EventArgs args)
        {
            var collectionViewSource = FindResource("HistoryAlarmCollectionViewSource") as CollectionViewSource;
            // The lookup yields null if the resource is missing or is not a CollectionViewSource,
            // and the steps that use it then do nothing.
            collectionViewSource?.GroupDescriptions.Clear();
            (DataContext as HistoryAlarmsViewModel)?.SetHitoryAlarmCollectionViewSource(collectionViewSource);
            Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                (DataContext as IViewModel)?.OnLoaded(null);
            }));
        }

    }
}
