/*
 * Polls the servo's alarm state in a background loop for as long as a servo stays connected. The
 * connect event creates a fresh cancellation source, clears the shared alarm collections and
 * per-axis flags, resets per-motor alarm times, and starts the loop. The disconnect event cancels
 * that source. Each pass refreshes history alarms, then current alarms, then waits the configured
 * interval. CheckIfHasAlarmsAsync is a separate one-shot read that also raises the alarm-status
 * event.
 */
using IXDELIA.PriraDex.Business.Alarm.Models;
using IXDELIA.PriraDex.Business.Alarm.ViewModels;
using static IXDELIA.PriraDex.Global.Shared.Instances;
using IXDELIA.PriraDex.Global.Shared.Interfaces;
using NLog;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
namespace IXDELIA.PriraDex.Business.Alarm
{
    public class AlarmModule : IAlarmModule, IModule
    {
        private readonly double _currentAlarmCheckInterval;
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        private CancellationTokenSource _cancellationTokenSource;
        public AlarmModule()
        {
            Global.Shared.Events.ServoConnectedEvent += Global_ServoConnectedEvent;
            Global.Shared.Events.ServoDisConnectedEvent += Global_ServoDisConnectedEvent;
            // Read once at construction; it is taken as seconds by the delay in the polling loop.
            _currentAlarmCheckInterval = Properties.Settings.Default.AlarmCheckInterval;
        }
        public async Task<bool> CheckIfHasAlarmsAsync()
        {
            var isAlarmed = await CheckCurrentAlarm();
            Global.Shared.Events.AlarmStatusChanged(this, isAlarmed);
            return isAlarmed;
        }
        private static async Task<bool> CheckCurrentAlarm()
        {
            var alarms = (await CurrentAlarmsViewModel.CurrentAlarmsViewModelInstance.GetAlarms()).ToArray();
            // No alarms read means not alarmed; otherwise any axis whose id differs from
            // NormalAlarmId counts, e.g. ids {normal, 5} gives true.
            if (alarms.Length == 0) return false;
            return alarms.Any(alarm => alarm.AlarmId != CurrentAlarmsModel.NormalAlarmId);
        }
        private void Global_ServoDisConnectedEvent(object sender, EventArgs e)
        {
            try
            {
                // The field is null until the first connect event, so a disconnect before then
                // does nothing.
                _cancellationTokenSource?.Cancel();
            }
            catch (Exception exception)
            {
                Logger.Error("Get a error when disconnect:{0}", exception.Message);
            }
        }
        private void Global_ServoConnectedEvent(object sender, EventArgs e)
        {
            // The source must exist before ReadAlarmAsync starts, because the loop captures it as
            // soon as it begins.
            _cancellationTokenSource = new CancellationTokenSource();
            ClearRecord();
            CurrentAlarmsViewModel.InitialAlarmDateTimes();
            ReadAlarmAsync();
        }
        private static void ClearRecord()
        {
            // The UI-bound collections are cleared on the dispatcher thread, and this step is
            // skipped when no Application exists; the per-axis status is cleared on the calling
            // thread.
            System.Windows.Application.Current?.Dispatcher.Invoke(() =>
            {
                CurrentAlarmsModel.Items.Clear();
                CurrentAlarmsModel.CurrentAlarmRecord.Clear();
                HistoryAlarmsModel.Items.Clear();
            });
            CurrentDevice.AxisesAlarmStatus.Clear();
        }
        private async void ReadAlarmAsync()
        {
            // A local copy keeps this loop tied to its own source, so a later reconnect that
            // replaces the field does not affect it.
            var cancellationTokenSource = _cancellationTokenSource;
            await Task.Run(async () =>
           {
               try
               {
                   while (true)
                   {
                       // Cancellation is checked only here, so a stop takes effect after the
                       // current reads and delay finish; the records are then cleared again.
                       if (cancellationTokenSource.IsCancellationRequested)
                       {
                           ClearRecord();
                           return;
                       }
                       await HistoryAlarmsViewModel.GetHistoryAlarmsAsync();
                       await CurrentAlarmsViewModel.CurrentAlarmsViewModelInstance.GetCurrentAlarmAsync();
                       await Task.Delay(TimeSpan.FromSeconds(_currentAlarmCheckInterval));
                   }
               }
               catch (Exception exception)
               {
                   // Exceptions raised after cancellation are dropped without logging.
                   if (!cancellationTokenSource.IsCancellationRequested)
                   {
                       Logger.Error("AlarmModule get a IOException:{0}", exception.Message);
                   }
               }
           });
        }
    }
}
