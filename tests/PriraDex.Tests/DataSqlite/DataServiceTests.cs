/*
 * Reads the test database through the SQLite data services. The instance services are keyed by a
 * ServoNumber, and the static DataService by a name string. The tests cover: reading a servo
 * number's table into classes whose columns are marked, falling back when a number has no table,
 * filtering by column values including null, the static path's lookup by row type and its
 * callback, and column attributes from another part matched by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Data.Sqlite.DataService;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Models;
using Xunit;

namespace PriraDex.Tests.DataSqlite
{
    public class DataServiceTests
    {
        public DataServiceTests()
        {
            // xUnit builds a new instance of the class for every test, so this runs ahead of each
            // one.
            TestDatabase.EnsureMade();
        }

        [Fact]
        public async Task ReadsTheTableOfTheServoNumberWithItsMarkedColumns()
        {
            var service = new AlarmDataService();
            Assert.True(service.CheckIfTableExists(new ServoNumber(10, 4, 1)));

            var alarms = await service.GetItemsAsync<AlarmParameter>(new ServoNumber(10, 4, 1));

            // The ids are sorted here so that the assertion does not depend on the order the
            // service returns rows in.
            Assert.Equal(new[] { 0, 2, 4, 16, 65 }, alarms.Select(a => a.Id).OrderBy(x => x));
            Assert.Equal("Alarm_10_ID_16_Name", alarms.Single(a => a.Id == 16).Name);

            var oscilloscope = await new SampleParametersDataService().GetItemsAsync<OscilloscopeParameter>(new ServoNumber(10, 4, 1));
            // Authority and DataType are compared as enum values, so the stored column values come
            // back converted into those types.
            Assert.Equal(Authority.Advanced, oscilloscope.Single(p => p.PrimaryNo == 3).Authority);
            Assert.Equal(DataType.Int16, oscilloscope.Single(p => p.PrimaryNo == 3).DataType);
        }

        [Fact]
        public async Task FallsBackToTheParentServoNumberAndFailsWhereNoneHasATable()
        {
            var service = new IODataService();

            // One row, named for series 20, is expected for a number that the test treats as
            // having no table of its own.
            var items = await service.GetItemsAsync<IOParameter>(new ServoNumber(20, 1, 7));

            Assert.Equal("Series 20 input", items.Single().Name);
            Assert.Equal(IoConfigType.Di, items.Single().Type);
            // Series 30 has no table at any level: the existence check gives false, and reading
            // throws rather than returning an empty list.
            Assert.False(service.CheckIfTableExists(new ServoNumber(30, 1, 1)));
            await Assert.ThrowsAnyAsync<Exception>(() => service.GetItemsAsync<IOParameter>(new ServoNumber(30, 1, 1)));
        }

        [Fact]
        public async Task FiltersByValueAndByNull()
        {
            var service = new ParametersDataService();
            var number = new ServoNumber(10, 4, 1);

            // A null in the filter matches rows whose SubNo is NULL, so only the parent row, id
            // 12, is found; SubNo 1 picks out its digit row, id 13.
            var parent = await service.GetItemsAsync<Parameter>(number, new Dictionary<string, object> { { "PrimaryNo", 5 }, { "SubNo", null } });
            var digit = await service.GetItemsAsync<Parameter>(number, new Dictionary<string, object> { { "PrimaryNo", 5 }, { "SubNo", 1 } });
            // The enum is passed as its name text, and four output rows match it.
            var outputs = await new IODataService().GetItemsAsync<IOParameter>(number, new Dictionary<string, object> { { "Type", IoConfigType.Do.ToString() } });

            Assert.Equal(12, parent.Single().Id);
            Assert.Equal(13, digit.Single().Id);
            Assert.Equal(new[] { "COIN", "TGON", "S-RDY", "ALM" }, outputs.OrderBy(x => x.Id).Select(x => x.Name));
        }

        [Fact]
        public async Task StaticDataServiceReadsByRowTypeThenMatchesAndHandsTheListOn()
        {
            List<MonitorParameter> handedOn = null;

            // The predicate keeps only the rows without a SubNo. The callback receives the very
            // list that is returned, which Assert.Same checks.
            var items = await DataService.GetItemsAsync<MonitorParameter>("10_4_1", p => p.SubNo == null, list => handedOn = list);

            Assert.Same(handedOn, items);
            Assert.Equal(new[] { 0, 1, 2, 5 }, items.Select(p => p.PrimaryNo).OrderBy(x => x));
            Assert.Equal(4, (await DataService.GetItemsAsync<PinParameter>("10_4_1")).Count);
            // Motor has no table the static service can map it to, so the read throws
            // ArgumentException instead of returning nothing.
            await Assert.ThrowsAsync<ArgumentException>(() => DataService.GetItemsAsync<Motor>("10_4_1"));
        }

        [Fact]
        public async Task ColumnsMarkedByAnotherPartsDatabaseColumnAttributeAreRead()
        {
            var items = await DataService.GetItemsAsync<OtherPart.IOParameter>("10_4_1");

            Assert.Equal("S-ON", items.OrderBy(x => x.Id).First().Name);
            // Type carries no [DatabaseColumn], so it is not filled and stays null, although the
            // IO table does have a Type column.
            Assert.Null(items.First().Type);
        }
    }
}

namespace PriraDex.Tests.DataSqlite.OtherPart
{
    /// <summary>
    /// This attribute has the same name as the Models part's attribute but is a different type. Its
    /// columns are read only if the service matches the attribute by its name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DatabaseColumnAttribute : Attribute
    {
    }

    /// <summary>
    /// A row class as the Models part writes them: its own attribute of the same name.
    /// </summary>
    public class IOParameter
    {
        [DatabaseColumn]
        public int Id { get; set; }

        [DatabaseColumn]
        public string Name { get; set; }

        public string Type { get; set; }
    }
}
