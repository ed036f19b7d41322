using System.Collections.Generic;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Business.Alarm.ViewModels;
using IXDELIA.PriraDex.Global.Shared.Models;
using static IXDELIA.PriraDex.Global.Shared.Instances;

namespace IXDELIA.PriraDex.Business.Alarm.DataServices
{
    /// <summary>
    /// The alarm history of each motor of the drive: the entries from Alarm_HistoryAlarmsStartCommand on.
    /// </summary>
    public static class HistoryAlarmsDataService
    {
        /// <summary>
        /// Entries the drive keeps per axis.
        /// </summary>
        private const uint HistoryAlarmsCount = 10;

        public static async Task<IEnumerable<AlarmParameter>> ReadHistoryAlarms()
        {
            var alarms = new List<AlarmParameter>();
            foreach (var motor in CurrentDevice.Motors)
            {
                var alarmIds = await Adapter.ReadFromAsync(CurrentDevice.ServoConfiguration.ServoAddresses.Alarm_HistoryAlarmsStartCommand, HistoryAlarmsCount, motor.AxisNumber);
                foreach (var alarmId in alarmIds)
                {
                    alarms.Add(await AlarmTable.CreateAlarmAsync(alarmId, motor.AxisNumber));
                }
            }

            return alarms;
        }

        /// <summary>
        /// Asks every motor to clear its history.
        /// </summary>
        public static async Task ClearHistoryAlarmsAsync(MainPanelViewModel mainPanelViewModel)
        {
            foreach (var motor in CurrentDevice.Motors)
            {
                await Adapter.WriteAsync(CurrentDevice.ServoConfiguration.ServoAddresses.Alarm_ClearHistoryAlarmCommand, 1, motor.AxisNumber);
            }
        }
    }
}
