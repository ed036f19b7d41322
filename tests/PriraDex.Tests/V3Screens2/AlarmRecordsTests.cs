using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Business.Alarm.DataServices;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Models;
using PriraDex.Tests.V3Screens;
using Xunit;

namespace PriraDex.Tests.V3Screens2
{
    [Collection(InstancesCollection.Name)]
    public class AlarmRecordsTests
    {
        [Fact]
        public async Task EachMotorsCurrentAndHistoryAlarmsAreReadAndNamedFromTheServosTable()
        {
            var adapter = ScreensServo.Connect();
            var commands = Instances.CurrentDevice.ServoConfiguration.ServoAddresses;
            adapter[0, commands.Alarm_CurrentAlarmCommand.Address] = 5;
            adapter[1, commands.Alarm_CurrentAlarmCommand.Address] = 0;
            adapter[1, commands.Alarm_HistoryAlarmsStartCommand.Address] = 9;
            adapter[1, commands.Alarm_HistoryAlarmsStartCommand.Address + 1] = 5;
            adapter[1, commands.Alarm_HistoryAlarmsStartCommand.Address + 10] = 9;
            var motors = Instances.CurrentDevice.Motors;
            Instances.CurrentDevice.Motors = new List<Motor> { new Motor { AxisNumber = 0 }, new Motor { AxisNumber = 1 } };
            try
            {
                var current = (await CurrentAlarmsDataService.ReadCurrentAlarm()).ToList();
                Assert.Equal(new[] { "0 5 A.05 Overcurrent", "1 0 Normal No alarm" },
                    current.Select(a => $"{a.Axis} {a.AlarmId} {a.Name} {a.Description}"));
                Assert.All(current, a => Assert.NotNull(a.Time));

                var history = (await HistoryAlarmsDataService.ReadHistoryAlarms()).ToList();
                Assert.Equal(20, history.Count);
                Assert.Equal(new uint[] { 0, 1 }, history.Select(a => a.Axis).Distinct());
                Assert.Equal(new[] { "9 A.09", "5 A.05", "0 Normal" }, history.Skip(10).Take(3).Select(a => $"{a.AlarmId} {a.Name}"));
                // An id the table does not name keeps its number and no name.
                adapter[0, commands.Alarm_CurrentAlarmCommand.Address] = 77;
                Assert.Null((await CurrentAlarmsDataService.ReadCurrentAlarm()).First().Name);
            }
            finally
            {
                Instances.CurrentDevice.Motors = motors;
            }
        }
    }
}
