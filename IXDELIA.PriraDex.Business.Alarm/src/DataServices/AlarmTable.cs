/*
 * Builds alarm records from raw alarm ids, naming each from a table of alarm parameters for the
 * current device's servo number. The table is static and shared by every caller, and it is
 * reloaded only when the servo number's text differs from the one last loaded.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Global.Shared.Models;
using IXDELIA.PriraDex.Logic.Database.Providers;
using static IXDELIA.PriraDex.Global.Shared.Instances;

namespace IXDELIA.PriraDex.Business.Alarm.DataServices
{
    /// <summary>
    /// Turns alarm ids read from the drive into alarm records, named from the servo's alarm table
    /// (loaded once per servo number).
    /// </summary>
    internal static class AlarmTable
    {
        private static readonly AlarmParametersProvider Provider = new AlarmParametersProvider();
        private static string _servoNumber;
        private static List<AlarmParameter> _alarms = new List<AlarmParameter>();

        public static async Task<AlarmParameter> CreateAlarmAsync(int alarmId, uint axis)
        {
            var servoNumber = CurrentDevice.ServoNumber?.ToString();
            // A null servo number gives null, which equals the initial null key, so nothing is
            // loaded and every record gets null names until a number is present.
            if (servoNumber != _servoNumber)
            {
                _alarms = await Provider.GetItemsAsync<AlarmParameter>(CurrentDevice.ServoNumber);
                _servoNumber = servoNumber;
            }

            // An id missing from the table still yields a record, with null Name and Description;
            // Id and AlarmId both carry the raw id.
            var entry = _alarms.FirstOrDefault(a => a.Id == alarmId);
            return new AlarmParameter
            {
                Id = alarmId,
                AlarmId = alarmId,
                Axis = axis,
                Name = entry?.Name,
                Description = entry?.Description
            };
        }
    }
}
