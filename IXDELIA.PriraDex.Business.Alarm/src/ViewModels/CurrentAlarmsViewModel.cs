/*
 * Reads current alarms from the data service, mirrors them into the shared static alarm model, and
 * tracks the last alarm id per axis. The alarm loop works through the lazily created static
 * instance. GetCurrentAlarmAsync first runs UpdateAlarmModel, which updates UI items on the
 * dispatcher. It then compares each alarm with CurrentAlarmRecord to spot new or changed ids, sets
 * CurrentDevice.AxisesAlarmStatus, raises the status event and may show a message box. OnLoaded
 * subscribes the handler supplied by the view to the servo-connected event.
 */
using IXDELIA.PriraDex.Business.Alarm.DataServices;
using IXDELIA.PriraDex.Business.Alarm.Models;
using IXDELIA.PriraDex.Business.Toolkit.Extensions;
using IXDELIA.PriraDex.Global.Shared.Extensions;
using static IXDELIA.PriraDex.Global.Shared.Instances;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using IXDELIA.PriraDex.Global.Shared.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows;
using NLog;
namespace IXDELIA.PriraDex.Business.Alarm.ViewModels
{
    public class CurrentAlarmsViewModel : IViewModel, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private static CurrentAlarmsViewModel _currentAlarmsViewModel;
        public CurrentAlarmsViewModel()
        {
            Model = new CurrentAlarmsModel();
            ClearCurrentAlarmCommand = new RelayCommand(ClearCurrentAlarm);
        }
        public ICommand ClearCurrentAlarmCommand { get; }
        /// <summary>
        /// Created on first access and reused after that.
        /// </summary>
        public static CurrentAlarmsViewModel CurrentAlarmsViewModelInstance =>
            _currentAlarmsViewModel ?? (_currentAlarmsViewModel = new CurrentAlarmsViewModel());
        public CurrentAlarmsModel Model { get; }
        /// <summary>
        /// Assigned by the CurrentAlarms view and subscribed in OnLoaded.
        /// </summary>
        public static EventHandler ServoConnectedEventHandler { get; set; }
        public async Task<IEnumerable<AlarmParameter>> GetAlarms()
        {
            return await CurrentAlarmsDataService.ReadCurrentAlarm();
        }
        public async Task GetCurrentAlarmAsync()
        {
            var alarms = await UpdateAlarmModel();
            var alarmBoxMsg = default(string);
            var alarmRecord = CurrentAlarmsModel.CurrentAlarmRecord;
            var normalAlarmId = CurrentAlarmsModel.NormalAlarmId;
            foreach (var alarm in alarms)
            {
                // record marks a non-normal alarm on this axis; warning marks an id that is first
                // seen or changed since the last pass.
                var record = false;
                var warning = false;
                if (!alarmRecord.Keys.Contains(alarm.Axis))
                {
                    alarmRecord.Add(alarm.Axis, alarm.AlarmId);
                    warning = true;
                }
                else if (alarm.AlarmId != alarmRecord[alarm.Axis])
                {
                    alarmRecord[alarm.Axis] = alarm.AlarmId;
                    warning = true;
                }
                // An axis that returns to normal updates its record but adds no message, so a
                // later alarm on it warns again.
                if (alarm.AlarmId != normalAlarmId)
                {
                    record = true;
                    if (warning)
                    {
                        // With two motors, axis X with alarm 12 "Overload" adds "X    12 :
                        // Overload\n"; with one motor it adds "12 : Overload" with no newline.
                        alarmBoxMsg += CurrentDevice.Motors.Count > 1 ?
                           $"{alarm.Axis}    {alarm.AlarmId} : {alarm.Name}\n" :
                           $"{alarm.AlarmId} : {alarm.Name}";
                    }
                }
                if (CurrentDevice.AxisesAlarmStatus.Keys.Contains(alarm.Axis))
                {
                    CurrentDevice.AxisesAlarmStatus[alarm.Axis] = record;
                }
                else
                {
                    CurrentDevice.AxisesAlarmStatus.Add(alarm.Axis, record);
                }
            }
            // Raised on every pass, even when nothing changed, and is true if any axis flag is
            // true.
            Global.Shared.Events.AlarmStatusChanged(CurrentAlarmsViewModelInstance, CurrentDevice.AxisesAlarmStatus.Any(a => a.Value));
            // The box is shown only when new alarms produced text and the servo status is Server.
            if (!string.IsNullOrEmpty(alarmBoxMsg) && CurrentDevice.ServoStatus == Global.Shared.Enumerations.ServoStatus.Server)
            {
                MessageBoxHelper.ShowMessageBox(WarningLevel.Error, alarmBoxMsg, "PriraDex V3");
            }
        }
        public void OnLoaded(Motor motor = null)
        {
            // The handler is added again on each call.
            Global.Shared.Events.ServoConnectedEvent += ServoConnectedEventHandler;
            LoadCurrentAlarmsAsync();
        }
        public void Dispose()
        {
        }
        private void LoadCurrentAlarmsAsync()
        {
            Model.AxisVisibility = CurrentDevice.Motors.Count > 1 ? Visibility.Visible : Visibility.Collapsed;
        }
        private async void ClearCurrentAlarm(object mainPanelViewModel)
        {
            try
            {
                if (CurrentDevice.ServoStatus == Global.Shared.Enumerations.ServoStatus.Offline
                    ||
                    CurrentDevice.ServoStatus == Global.Shared.Enumerations.ServoStatus.OffLineStudy) return;
                // This call is not awaited; the alarms are then read again to refresh the model
                // and flags.
                CurrentAlarmsDataService.ClearCurrentAlarmAsync(mainPanelViewModel);
                await GetCurrentAlarmAsync();
            }
            catch (Exception)
            {
                Logger.Error("Get an exception when clear current alarm.");
            }
        }
        private async Task<AlarmParameter[]> UpdateAlarmModel()
        {
            var alarmInfos = (await GetAlarms()).ToArray();
            System.Windows.Application.Current?.Dispatcher.Invoke(DispatcherPriority.Input, new Action(() =>
            {
                // On the first pass the items are filled straight from the read. Later passes only
                // update existing items, matched by axis.
                if (CurrentAlarmsModel.Items.Count == 0)
                {
                    alarmInfos.ForEach(CurrentAlarmsModel.Items.Add);
                }
                foreach (var alarmItem in CurrentAlarmsModel.Items)
                {
                    foreach (var alarm in alarmInfos)
                    {
                        if (alarmItem.Axis != alarm.Axis) continue;
                        // An unchanged id leaves the item and its Time as they are; a changed id
                        // stamps the current local time.
                        if (alarmItem.AlarmId == alarm.AlarmId) break;
                        alarmItem.Time = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                        alarmItem.AlarmId = alarm.AlarmId;
                        alarmItem.Name = alarm.Name;
                        alarmItem.Description = alarm.Description;
                        break;
                    }
                }
            }));
            return alarmInfos;
        }
        public static void InitialAlarmDateTimes()
        {
            // Reuses the dictionary when one exists, then adds one entry per motor set to now.
            if (CurrentAlarmsModel.AlarmDateTimes != null)
            {
                CurrentAlarmsModel.AlarmDateTimes.Clear();
            }
            else
            {
                CurrentAlarmsModel.AlarmDateTimes = new Dictionary<Motor, DateTime>();
            }
            foreach (var motor in CurrentDevice.Motors)
            {
                CurrentAlarmsModel.AlarmDateTimes.Add(motor, DateTime.Now);
            }
        }
    }
}
