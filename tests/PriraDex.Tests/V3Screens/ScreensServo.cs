using System;
using System.Data.SQLite;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.ConstantValues;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Models;
using Xunit;

namespace PriraDex.Tests.V3Screens
{
    /// <summary>
    /// Tests that set the earlier version's shared instances (adapter, current device) run one at a
    /// time, after the others.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class InstancesCollection
    {
        public const string Name = "V3 Instances";
    }

    /// <summary>
    /// A servo of family 71 in the program's database (<see cref="DataSqlite.TestDatabase"/>),
    /// with the homing, linear homing and input reference parameters and an alarm table, made the
    /// current device over a
    /// <see cref="RegisterAdapter"/>.
    /// </summary>
    public static class ScreensServo
    {
        public static readonly ServoNumber Number = new ServoNumber(71, 1, 1);
        private static readonly Lazy<bool> Table = new Lazy<bool>(CreateTable);

        public static RegisterAdapter Connect()
        {
            Assert.True(Table.Value);
            var adapter = new RegisterAdapter();
            Instances.Adapter = adapter;
            Instances.CurrentDevice.ServoNumber = Number;
            return adapter;
        }

        private static bool CreateTable()
        {
            using (var connection = new SQLiteConnection("Data Source=" + DataSqlite.TestDatabase.EnsureMade()))
            {
                connection.SetPassword(ConstantValues.DefaultDatabasePassword);
                connection.Open();
                new SQLiteCommand("CREATE TABLE `Parameters_71` (Id INTEGER, PrimaryNo INTEGER, SubNo INTEGER, Address INTEGER, Name TEXT, Description TEXT, " +
                                  "DataType INTEGER, Authority INTEGER, DefaultValue INTEGER, MinValue INTEGER, MaxValue INTEGER, Unit TEXT, Property INTEGER); " +
                                  "CREATE TABLE `Alarm_71` (Id INTEGER, Name TEXT, Description TEXT)", connection).ExecuteNonQuery();
                var id = 0;
                foreach (var row in new[]
                         {
                             Tuple.Create(4, (int?) null, DataType.Hex), Tuple.Create(4, (int?) 2, DataType.Hex),
                             Tuple.Create(300, (int?) null, DataType.Short), Tuple.Create(501, (int?) null, DataType.Short),
                             Tuple.Create(680, (int?) null, DataType.Short),
                             Tuple.Create(685, (int?) null, DataType.Short), Tuple.Create(686, (int?) null, DataType.Short),
                             Tuple.Create(690, (int?) null, DataType.Short), Tuple.Create(691, (int?) null, DataType.Short)
                         })
                {
                    using (var command = new SQLiteCommand("INSERT INTO `Parameters_71` VALUES (@id, @no, @sub, @no, @name, '', @type, 0, 0, 0, 9999, '', 1)", connection))
                    {
                        command.Parameters.AddWithValue("@id", ++id);
                        command.Parameters.AddWithValue("@no", row.Item1);
                        command.Parameters.AddWithValue("@sub", (object) row.Item2 ?? DBNull.Value);
                        command.Parameters.AddWithValue("@name", "Pn" + row.Item1 + (row.Item2.HasValue ? "." + row.Item2 : ""));
                        command.Parameters.AddWithValue("@type", (int) row.Item3);
                        command.ExecuteNonQuery();
                    }
                }

                foreach (var alarm in new[] { Tuple.Create(0, "Normal", "No alarm"), Tuple.Create(5, "A.05", "Overcurrent"), Tuple.Create(9, "A.09", "Encoder broken") })
                {
                    using (var command = new SQLiteCommand("INSERT INTO `Alarm_71` VALUES (@id, @name, @description)", connection))
                    {
                        command.Parameters.AddWithValue("@id", alarm.Item1);
                        command.Parameters.AddWithValue("@name", alarm.Item2);
                        command.Parameters.AddWithValue("@description", alarm.Item3);
                        command.ExecuteNonQuery();
                    }
                }
            }

            return true;
        }
    }
}
