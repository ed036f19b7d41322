using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Global.Shared.ConstantValues;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Models;
using IXDELIA.PriraDex.Logic.Database.Providers;
using Xunit;

namespace PriraDex.Tests.V3Shared
{
    /// <summary>
    /// The earlier version's providers over the program's database, as the data tests make it
    /// (<see cref="DataSqlite.TestDatabase"/>), with tables of a servo family of their own added.
    /// </summary>
    public class LogicDatabaseProvidersTests
    {
        private static readonly ServoNumber Servo = new ServoNumber(61, 1001, 3);
        private static readonly Lazy<bool> Database = new Lazy<bool>(CreateTables);

        public LogicDatabaseProvidersTests()
        {
            Assert.True(Database.Value);
        }

        private static bool CreateTables()
        {
            using (var connection = new SQLiteConnection("Data Source=" + DataSqlite.TestDatabase.EnsureMade()))
            {
                connection.SetPassword(ConstantValues.DefaultDatabasePassword);
                connection.Open();
                Execute(connection, "CREATE TABLE `Parameters_61_1001` (Id INTEGER, PrimaryNo INTEGER, SubNo INTEGER, Address INTEGER, Name TEXT, Description TEXT, " +
                                    "DataType INTEGER, Authority INTEGER, DefaultValue INTEGER, MinValue INTEGER, MaxValue INTEGER, Unit TEXT, Property INTEGER)");
                Execute(connection, "CREATE TABLE `Parameters_62` AS SELECT * FROM `Parameters_61_1001`");
                Execute(connection, "CREATE TABLE `Alarm_61` (Id INTEGER, Name TEXT, Description TEXT)");
                Execute(connection, "CREATE TABLE `Alarm_62` AS SELECT * FROM `Alarm_61`");
                Execute(connection, "CREATE TABLE `IoConfig_61` (Id INTEGER, Name TEXT, Type TEXT)");

                Insert(connection, "Parameters_61_1001", 1, 5, null, 5, "Pn005", "", (int)DataType.Hex, 0, 0x10, 0, 0xFFFF, "", 1);
                Insert(connection, "Parameters_61_1001", 2, 5, 1, 5, "Pn005.1", "", (int)DataType.Hex, 0, 1, 0, 0xF, "", 1);
                Insert(connection, "Parameters_61_1001", 3, 305, null, 305, "Pn305", "", (int)DataType.Short, 0, 500, 0, 6000, "rpm", 1);
                Insert(connection, "Parameters_62", 1, 305, null, 305, "Pn305", "", (int)DataType.Short, 0, 500, 600, 6000, "rpm", 1);

                Insert(connection, "Alarm_61", 0, "Normal", "No alarm");
                Insert(connection, "Alarm_61", 2, "A.02", "Parameter damaged");
                Insert(connection, "Alarm_62", 2, "A.02", "");
                Insert(connection, "Alarm_62", 2, "A.03", "");

                Insert(connection, "IoConfig_61", 1, "S-ON", IoConfigType.Di.ToString());
                Insert(connection, "IoConfig_61", 2, "COIN", IoConfigType.Do.ToString());
                Insert(connection, "IoConfig_61", 3, "ALM", IoConfigType.Do.ToString());
            }

            return true;
        }

        private static void Execute(SQLiteConnection connection, string sql)
        {
            using (var command = new SQLiteCommand(sql, connection))
            {
                command.ExecuteNonQuery();
            }
        }

        private static void Insert(SQLiteConnection connection, string table, params object[] values)
        {
            var names = values.Select((v, i) => "@p" + i).ToList();
            using (var command = new SQLiteCommand($"INSERT INTO `{table}` VALUES ({string.Join(", ", names)})", connection))
            {
                for (var i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue(names[i], values[i] ?? DBNull.Value);
                }

                command.ExecuteNonQuery();
            }
        }

        [Fact]
        public async Task ReadsAServosParametersFromItsFamilysTable()
        {
            var provider = new ParametersProvider();
            Assert.True(provider.CheckIfDataExist(Servo));
            Assert.False(provider.CheckIfDataExist(new ServoNumber(63)));

            var parameters = await provider.GetItemsAsync<Parameter>(Servo);
            Assert.Equal(new[] { "Pn005", "Pn005.1", "Pn305" }, parameters.Select(p => p.Name));
            Assert.Equal(6000, parameters[2].MaxValue);
            Assert.Equal(DataType.Hex, parameters[0].DataType);

            Assert.Equal("Pn005", (await ParametersProvider.GetParameterAsync(Servo, 5)).Name);
            Assert.Equal("Pn005.1", (await ParametersProvider.GetParameterAsync(Servo, 5, 1)).Name);
            Assert.Null(await ParametersProvider.GetParameterAsync(Servo, 999));
            await Assert.ThrowsAsync<DataException>(() => ParametersProvider.GetParameterAsync(new ServoNumber(63), 5));
        }

        [Fact]
        public async Task RejectsATableWhoseDefaultLiesBelowTheMinimum()
        {
            var error = await Assert.ThrowsAsync<InvalidDataException>(() => new ParametersProvider().GetItemsAsync<Parameter>(new ServoNumber(62)));
            Assert.Equal(nameof(Parameter.MinValue), error.Message);
        }

        [Fact]
        public async Task ReadsAlarmsAndRejectsATableWithDuplicateIds()
        {
            var alarms = await new AlarmParametersProvider().GetItemsAsync<AlarmParameter>(Servo, new Dictionary<string, object> { { "Id", 2 } });
            Assert.Equal("Parameter damaged", alarms.Single().Description);

            var error = await Assert.ThrowsAsync<InvalidDataException>(() => new AlarmParametersProvider().GetItemsAsync<AlarmParameter>(new ServoNumber(62)));
            Assert.Equal(nameof(AlarmParameter.Id), error.Message);
        }

        [Fact]
        public async Task ReadsTheIoConfigurationOfOneType()
        {
            var outputs = await new IOParameterProvider().GetItemsAsync<IOParameter>(Servo,
                new Dictionary<string, object> { { "Type", IoConfigType.Do.ToString() } });
            Assert.Equal(new[] { "COIN", "ALM" }, outputs.Select(p => p.Name));
            Assert.All(outputs, p => Assert.Equal(IoConfigType.Do, p.Type));
        }
    }
}
