/*
 * Checks the rows the offline drive reads from the test database against both string tables,
 * running in the UI-culture collection. The fields capture the thread's UI culture and the default
 * UI culture when xUnit builds the class. Dispose puts both back after the test, so culture
 * changes made while loading string tables do not leak into other tests of the collection.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Data.Sqlite.DataService;
using IXDELIA.PriraDex.Models.DataModels;
using IXDELIA.PriraDex.Utility.Localization;
using PriraDex.Tests.Home;
using PriraDex.Tests.Utility;
using Prism.Events;
using Xunit;

namespace PriraDex.Tests.DataSqlite
{
    [Collection(nameof(UICultureCollection))]
    public class ShippedRowsTests : IDisposable
    {
        private readonly CultureInfo _uiCulture = Thread.CurrentThread.CurrentUICulture;
        private readonly CultureInfo _defaultUICulture = CultureInfo.DefaultThreadCurrentUICulture;

        public void Dispose()
        {
            Thread.CurrentThread.CurrentUICulture = _uiCulture;
            CultureInfo.DefaultThreadCurrentUICulture = _defaultUICulture;
        }

        /// <summary>
        /// The offline drive's alarm, monitor and oscilloscope rows as the pages read them: each
        /// text is a key of both string tables, and the trace page's default channels and channel
        /// combinations (matched by key) sample a real address.
        /// </summary>
        [Fact]
        public async Task TheOfflineDrivesRowsHoldTextKeysAndTheTraceDefaultChannels()
        {
            TestDatabase.EnsureMade();
            var alarms = await DataService.GetItemsAsync<AlarmParameter>("10_4_1");
            var oscilloscope = await DataService.GetItemsAsync<OscilloscopeParameter>("10_4_1");
            var blackBox = await DataService.GetItemsAsync<BlackBoxOscilloscopeParameter>("10_4_1");

            foreach (var id in new[] { 36, 4, 23, 18, 46, 8, 5, 11 })
            {
                // Contains rather than equality, so only the ID_n_Name part of each key is
                // checked.
                Assert.Contains(oscilloscope, p => p.Name.Contains($"ID_{id}_Name"));
            }
            Assert.DoesNotContain(oscilloscope, p => p.Address == 0);
            Assert.DoesNotContain(blackBox, p => p.Address == 0);
            // Null alarm texts are dropped before lookup; the monitor names are read here by a
            // fourth query.
            var keys = alarms.SelectMany(a => new[] { a.Name, a.Description, a.Correction_Measures }).Where(k => k != null)
                .Concat((await DataService.GetItemsAsync<MonitorParameter>("10_4_1")).Select(p => p.Name))
                .Concat(oscilloscope.Select(p => p.Name)).Concat(blackBox.Select(p => p.Name)).ToList();
            foreach (var culture in new[] { "en-US", "zh-CN" })
            {
                var texts = new LocalizationManager(new Settings { CultureName = culture }, new EventAggregator());
                // A key counts as present when GetString returns anything other than the empty
                // string, and every key must pass in both cultures.
                Assert.All(keys, k => Assert.NotEqual("", texts.GetString(k)));
            }
        }
    }
}
