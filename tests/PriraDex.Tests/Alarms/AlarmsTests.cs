/*
 * Drives two alarm view models through the shared test container and its Prism event aggregator.
 * The knowledge-base test connects an offline servo of number 10-4-1, announces it as selected,
 * and reads the page after two navigations. The ribbon test turns alarm notices off and on per
 * servo name by publishing events, then reads each setting back through a query event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Alarms.ViewModels;
using IXDELIA.PriraDex.Models.Address;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Events;
using PriraDex.Tests.Models;
using PriraDex.Tests.Operation;
using Prism.Events;
using Prism.Ioc;
using Xunit;

namespace PriraDex.Tests.Alarms
{
    /// <summary>
    /// The alarm pages that load without WPF. The alarm display page (its visibilities are WPF
    /// types) and the ribbon's alarm notice (raised through the WPF dispatcher), where a drive's
    /// alarm code is looked up, cannot run under Mono.
    /// </summary>
    [Collection(nameof(ModelsContainer))]
    public class AlarmsTests
    {
        [Fact]
        public async Task TheKnowledgeBaseListsTheAlarmRecordsOfTheCurrentServosModel()
        {
            var provider = ModelsContainer.Instance.Resolve<ServoProvider>();
            var servo = (OfflineServo)(await provider.SearchOfflineAsync("Offline")).Single();
            servo.Address = ModelsContainer.Instance.Resolve<ModbusAddressManager>().GetAddress("0");
            servo.Name = "ED3L-KB";
            servo.ServoNumber = new ServoNumber(10, 4, 1);
            await provider.ConnectAsync(servo);
            var servos = ModelsContainer.Instance.Resolve<List<IServo>>();
            // The event carries the servo's position in the container's shared servo list, not the
            // servo itself.
            ModelsContainer.Instance.Resolve<IEventAggregator>().GetEvent<SelectedServoChangedEvent>().Publish(servos.IndexOf(servo));
            try
            {
                var page = new AlarmKnowledgeBaseViewModel(PageContainer.Make());
                page.OnNavigatedTo(null);
                page.OnNavigatedTo(null);

                Assert.Equal("V1.3", page.Version);
                // The rows of Alarm_10_4_1 in the shipped database, once each after two visits.
                Assert.Equal(new[] { 0, 2, 4, 16, 65 }, page.TotalAlarms.Select(a => a.Id));
                var alarm = page.TotalAlarms.Single(a => a.Id == 4);
                Assert.Equal(("Alarm_10_ID_4_Name", "Alarm_10_ID_4_Correction_Measures"), (alarm.Name, alarm.Correction_Measures));
                Assert.DoesNotContain(page.TotalAlarms, a => a.Id == 0x7F);
            }
            finally
            {
                // The servo list is shared through the container, so the servo is taken out even
                // when an assertion fails, keeping it from later tests in the collection.
                servos.Remove(servo);
            }
        }

        [Fact]
        public void AlarmNoticesStayOnForEachServoUntilTurnedOffForIt()
        {
            var container = PageContainer.Make();
            var ribbon = new AlarmsRibbonViewModel(container);
            var events = container.Resolve<IEventAggregator>();
            // Each query is built on a fresh offline servo with only its name set, so the answer
            // depends on the name alone. The subscriber must fill ShowAlarmTip on this same
            // object, because it is read back after Publish returns.
            bool ShowsTips(string name)
            {
                var query = new AlarmTipSettingsQueryEventArgs(new OfflineServo(new ServoConfigProvider()) { Name = name });
                events.GetEvent<AlarmTipSettingsQueryEvent>().Publish(query);
                return query.ShowAlarmTip;
            }

            // A name that was never turned off shows notices by default.
            Assert.True(ShowsTips("A"));
            events.GetEvent<EnableAlarmTipEvent>().Publish(new EnableAlarmTipEventArgs("A", false));
            Assert.False(ShowsTips("A"));
            // Turning off A leaves B on, so the setting is kept per name.
            Assert.True(ShowsTips("B"));
            events.GetEvent<EnableAlarmTipEvent>().Publish(new EnableAlarmTipEventArgs("A", true));
            Assert.True(ShowsTips("A"));
            // Prism holds subscriptions weakly by default. Without this, the ribbon could be
            // collected during the test and its handlers would stop answering the queries.
            GC.KeepAlive(ribbon);
        }
    }
}
