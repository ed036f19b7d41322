/*
 * Keeps the shared history-alarm list in step with the drive's alarm history. The static
 * GetHistoryAlarmsAsync reads the history off the UI thread, then reconciles
 * HistoryAlarmsModel.Items on the dispatcher. It is awaited by the alarm module's polling loop and
 * again after the clear command. On a multi-motor device, loading groups the rows by axis, so the
 * collection view source must be set before OnLoaded runs there.
 */
using IXDELIA.PriraDex.Business.Alarm.DataServices;
using IXDELIA.PriraDex.Business.Alarm.Models;
using IXDELIA.PriraDex.Global.Shared.Extensions;
using static IXDELIA.PriraDex.Global.Shared.Instances;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using NLog;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using IXDELIA.PriraDex.Business.Alarm.Converters;
namespace IXDELIA.PriraDex.Business.Alarm.ViewModels
{
    public class HistoryAlarmsViewModel : IViewModel, IDisposable
    {
        private static System.EventHandler _servoConnectedEventHandler;
        private static NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        public HistoryAlarmsViewModel()
        {
            Model = new HistoryAlarmsModel();
            ClearHistoryAlarmsCommand = new RelayCommand(ClearHisotyAlarms);
        }
        public ICommand ClearHistoryAlarmsCommand { get; }
        public HistoryAlarmsModel Model { get; }
        public static EventHandler ServoConnectedEventHandler
        {
            get
            {
                return _servoConnectedEventHandler;
            }
            set
            {
                // Each assignment subscribes the new value to ServoConnectedEvent, and values
                // assigned earlier stay subscribed.
                _servoConnectedEventHandler = value;
                Global.Shared.Events.ServoConnectedEvent += _servoConnectedEventHandler;
            }
        }
        public void SetHitoryAlarmCollectionViewSource(CollectionViewSource collectionViewSource)
        {
            Model.HistoryAlarmCollectionViewSource = collectionViewSource;
        }
        public void Dispose()
        {
        }
        public void OnLoaded(Motor motor = null)
        {
            LoadHistoryAlarmsAsync();
        }
        private void LoadHistoryAlarmsAsync()
        {
            // Grouping by axis is added only for multiple motors; a single axis shows a flat list.
            if (CurrentDevice.Motors.Count > 1)
            {
                Model.IsMultiAxis = true;
                AddGroupDescription();
            }
            else
            {
                Model.IsMultiAxis = false;
            }
        }
        private void AddGroupDescription()
        {
            // The group name comes from the Axis property value passed through the converter.
            Model.HistoryAlarmCollectionViewSource.GroupDescriptions.Add(new PropertyGroupDescription
            {
                PropertyName = nameof(AlarmParameter.Axis),
                Converter = new GroupConverter()
            });
        }
        /// <summary>
        /// The command parameter is cast with as, so a parameter that is not a MainPanelViewModel
        /// reaches the data service as null.
        /// </summary>
        private async void ClearHisotyAlarms(object mainPanelViewModel)
        {
            try
            {
                // As with the current alarms, clearing is skipped offline, where there is no drive
                // to clear.
                if (CurrentDevice.ServoStatus == Global.Shared.Enumerations.ServoStatus.Offline
                    ||
                    CurrentDevice.ServoStatus == Global.Shared.Enumerations.ServoStatus.OffLineStudy) return;
                // Rereads straight after the clear so the grid shows the drive's new history.
                await HistoryAlarmsDataService.ClearHistoryAlarmsAsync(mainPanelViewModel as MainPanelViewModel);
                await GetHistoryAlarmsAsync();
            }
            catch (Exception exception)
            {
                Logger.Error("Get a error when clear history alarms:{0}", exception.Message);
            }
        }
        public static async Task GetHistoryAlarmsAsync()
        {
            try
            {
                // The read runs on the caller's thread; only the list changes go through the
                // dispatcher. Without an Application, Invoke is skipped and the list is left
                // unchanged.
                var alarms =
                    (await HistoryAlarmsDataService.ReadHistoryAlarms()).ToArray();
                // Invoke blocks until the update has run at Input priority, so the next poll never
                // overlaps it.
                System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Input, new Action(() =>
                {
                    // An empty list is filled directly from the read.
                    if (HistoryAlarmsModel.Items.Count == 0)
                    {
                        alarms.ForEach(HistoryAlarmsModel.Items.Add);
                        return;
                    }
                    // Lists of equal length are compared by alarm id at each position; the first
                    // difference rebuilds the whole list.
                    if (alarms.Length == HistoryAlarmsModel.Items.Count)
                    {
                        try
                        {
                            // Example: held ids [10, 20, 30] and read ids [10, 25, 30] differ at i
                            // = 1, so the list is rebuilt from the read. Identical ids at every
                            // position leave the rows untouched, even if their other fields
                            // changed.
                            for (var i = 0; i < HistoryAlarmsModel.Items.Count; i++)
                            {
                                if (alarms[i].AlarmId == HistoryAlarmsModel.Items[i].AlarmId) continue;
                                HistoryAlarmsModel.Items.Clear();
                                alarms.ForEach(HistoryAlarmsModel.Items.Add);
                                break;
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.Error(e, "Update history alarms failed.");
                        }
                    }
                    else
                    {
                        // A different count, such as one new history entry, always rebuilds the
                        // whole list.
                        HistoryAlarmsModel.Items.Clear();
                        alarms.ForEach(HistoryAlarmsModel.Items.Add);
                    }
                }));
            }
            catch (Exception exception)
            {
                // Read failures are logged and swallowed, so the awaiting caller sees a normal
                // completion.
                Logger.Error("Get history alarms failed.{0}", exception.Message);
            }
        }
    }
}
