using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Models;
using IXDELIA.PriraDex.Models.Address;
using IXDELIA.PriraDex.Models.Connection;
using IXDELIA.PriraDex.Models.Device;
using IXDELIA.PriraDex.Models.Enums;
using IXDELIA.PriraDex.Models.OfflineServos;
using PriraDex.Tests.DataSqlite;
using Prism.Ioc;
using Xunit;

namespace PriraDex.Tests.Models
{
    /// <summary>
    /// An offline servo made and connected as the connect dialog does it, on tables of its servo
    /// number (10_2_1, ED3L AMA) made here in the program's database.
    /// </summary>
    [Collection(nameof(ModelsContainer))]
    public class OfflineServoTests
    {
        private static void MakeTables()
        {
            using (var connection = new SQLiteConnection($"Data Source={TestDatabase.EnsureMade()}"))
            {
                connection.SetPassword(ConstantValues.DefaultDatabasePassword);
                connection.Open();
                new SQLiteCommand(@"
CREATE TABLE IF NOT EXISTS Parameters_10_2_1 (Id INTEGER, PrimaryNo INTEGER, SubNo INTEGER, Name TEXT, Description TEXT,
    DataType TEXT, Authority TEXT, Address INTEGER, DefaultValue INTEGER, MinValue INTEGER, MaxValue INTEGER, Unit TEXT, Property INTEGER);
DELETE FROM Parameters_10_2_1;
INSERT INTO Parameters_10_2_1 VALUES (1, 100, NULL, 'Pn100', NULL, 'Short', 'Common', 696, 1, 0, 2, NULL, 1),
    (2, 535, NULL, 'Pn535', NULL, 'UnsignedShort', 'Advanced', 1566, 0, 0, 500, NULL, 1),
    (3, 536, NULL, 'Pn536', NULL, 'UnsignedShort', 'Advanced', 1568, 0, 0, 500, NULL, 1);
CREATE TABLE IF NOT EXISTS Alarm_10_2_1 (Id INTEGER, Name TEXT, Description TEXT, Correction_Measures TEXT, Remark TEXT);
CREATE TABLE IF NOT EXISTS IoConfig_10_2_1 (Id INTEGER, Name TEXT, Type TEXT);
CREATE TABLE IF NOT EXISTS Monitor_10_2_1 (Id INTEGER, Name TEXT, PrimaryNo INTEGER, SubNo INTEGER, Address INTEGER, DataType TEXT,
    Unit TEXT, Type INTEGER, CalculateMethod INTEGER, AndBy INTEGER, IsInterfaceDisplay INTEGER);
CREATE TABLE IF NOT EXISTS Oscilloscope_10_2_1 (Id INTEGER, Name TEXT, PrimaryNo INTEGER, SubNo INTEGER, Address INTEGER,
    CalculateMethod INTEGER, DataType TEXT, Authority TEXT, Unit TEXT, Property INTEGER, AndBy INTEGER);
CREATE TABLE IF NOT EXISTS PinConfig_10_2_1 (Id INTEGER, Name TEXT, PrimaryNo INTEGER, SubNo INTEGER, Type TEXT, StatePrimaryNo INTEGER, StateSubNo INTEGER);",
                    connection).ExecuteNonQuery();
            }
        }

        [Fact]
        public async Task ConnectsOnTheServoNumberChosenInTheDialogAndReadsItsParameters()
        {
            MakeTables();
            var container = ModelsContainer.Instance;
            var provider = container.Resolve<ServoProvider>();
            ConnectEventArgs connected = null;
            container.Resolve<Prism.Events.IEventAggregator>().GetEvent<ConnectEvent>().Subscribe(a => connected = connected ?? a);

            var servo = (await provider.SearchOfflineAsync("Offline")).Single();
            servo.Address = container.Resolve<ModbusAddressManager>().GetAddress("0");
            servo.Name = "ED3L-04AMA";
            var series = container.Resolve<IOfflineServoManager>().Configs.Single(c => c.ServoSeries == ServoSeries.ED3L);
            ((OfflineServo)servo).ServoNumber = series.SubSerieses.Single(s => s.SubSeries == "AMA").ServoNumber;
            await provider.ConnectAsync(servo);

            // The number set before connecting is kept (the name alone would give 0_0_0).
            Assert.Equal("10_2_1", servo.ServoNumber.ToString());
            Assert.Equal(ServoStatus.Offline, servo.Status);
            Assert.Same(servo, connected.ConnectedServo);
            Assert.Contains(servo, container.Resolve<List<IServo>>());
            Assert.Equal(new[] { 100, 535, 536 }, servo.Parameters.Select(p => p.PrimaryNo));
            Assert.Equal(Authority.Advanced, servo.Parameters[1].Authority);
            // ED3LProcess, registered for the parameters, set the defaults of a "-04" drive.
            Assert.Equal(50, servo.Parameters[1].DefaultValue);
            Assert.Equal(60, servo.Parameters[2].DefaultValue);
            Assert.Equal(60, await servo.Upload(servo.Parameters[2]));
            Assert.Empty(servo.AlarmParameters);
            Assert.Equal(46u, servo.Address.Device_UserPwdAddress);
        }
    }
}
