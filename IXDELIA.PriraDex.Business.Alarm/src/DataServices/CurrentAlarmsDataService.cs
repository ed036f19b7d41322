/*
 * Reads and clears the current alarm of each motor of the connected drive through the shared
 * Adapter, one motor at a time in the order of CurrentDevice.Motors. Each id that is read becomes
 * a named record through AlarmTable.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Global.Shared.Models;
using static IXDELIA.PriraDex.Global.Shared.Instances;

namespace IXDELIA.PriraDex.Business.Alarm.DataServices
{
    /// <summary>
    /// The current alarm of each motor of the drive (Alarm_CurrentAlarmCommand).
    /// </summary>
    public static class CurrentAlarmsDataService
    {
        public static async Task<IEnumerable<AlarmParameter>> ReadCurrentAlarm()
        {
            var alarms = new List<AlarmParameter>();
            foreach (var motor in CurrentDevice.Motors)
            {
                // Each read is awaited before the next motor's read, so the reads are sequential;
                // an exception from any read propagates and no list is returned.
                var alarmId = await Adapter.ReadAsync(CurrentDevice.ServoConfiguration.ServoAddresses.Alarm_CurrentAlarmCommand, motor.AxisNumber);
                var alarm = await AlarmTable.CreateAlarmAsync(alarmId, motor.AxisNumber);
                // The record is stamped with the local time at which it was built, not with a time
                // reported by the drive.
                alarm.Time = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
                alarms.Add(alarm);
            }

            return alarms;
        }

        /// <summary>
        /// Asks every motor to clear its current alarm.
        /// </summary>
        public static async Task ClearCurrentAlarmAsync(object mainPanelViewModel)
        {
            foreach (var motor in CurrentDevice.Motors)
            {
                // Writes 1 to the clear command of each axis in turn, awaiting each write before
                // the next.
                await Adapter.WriteAsync(CurrentDevice.ServoConfiguration.ServoAddresses.Alarm_ClearCurrentAlarmCommand, 1, motor.AxisNumber);
            }
        }
    }
}
