using System;
using System.Data.SQLite;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.ConstantValues;
using IXDELIA.PriraDex.Global.Shared.Enumerations;
using IXDELIA.PriraDex.Global.Shared.Models;
using PriraDex.Tests.V3Screens;
using Xunit;

namespace PriraDex.Tests.V3Screens2
{
    /// <summary>
    /// A servo of family 81 in the program's database (<see cref="DataSqlite.TestDatabase"/>), with
    /// the linear homing parameters and an alarm table, made the current device over a
    /// <see cref="RegisterAdapter"/>.
    /// </summary>
    public static class Screens2Servo
    {
        public static readonly ServoNumber Number = new ServoNumber(81, 1, 1);
        private static readonly Lazy<bool> Tables = new Lazy<bool>(CreateTables);

        public static RegisterAdapter Connect()
        {
            Assert.True(Tables.Value);
            var adapter = new RegisterAdapter();
            Instances.Adapter = adapter;
            Instances.CurrentDevice.ServoNumber = Number;
            return adapter;
        }

        private static bool CreateTables()
        {
            using (var connection = new SQLiteConnection("Data Source=" + DataSqlite.TestDatabase.EnsureMade()))
            {
                connection.SetPassword(ConstantValues.DefaultDatabasePassword);
                connection.Open();
                new SQLiteCommand("CREATE TABLE `Parameters_81` (Id INTEGER, PrimaryNo INTEGER, SubNo INTEGER, Address INTEGER, Name TEXT, Description TEXT, " +
                                  "DataType INTEGER, Authority INTEGER, DefaultValue INTEGER, MinValue INTEGER, MaxValue INTEGER, Unit TEXT, Property INTEGER); " +
                                  "CREATE TABLE `Alarm_81` (Id INTEGER, Name TEXT, Description TEXT)", connection).ExecuteNonQuery();
                foreach (var number in new[] { 680, 685, 686, 690, 691 })
                {
                    using (var command = new SQLiteCommand("INSERT INTO `Parameters_81` VALUES (@no, @no, NULL, @no, @name, '', @type, 0, 0, 0, 9999, '', 1)", connection))
                    {
                        command.Parameters.AddWithValue("@no", number);
                        command.Parameters.AddWithValue("@name", "Pn" + number);
                        command.Parameters.AddWithValue("@type", (int) DataType.Short);
                        command.ExecuteNonQuery();
                    }
                }

                foreach (var alarm in new[] { Tuple.Create(0, "Normal", "No alarm"), Tuple.Create(5, "A.05", "Overcurrent"), Tuple.Create(9, "A.09", "Encoder broken") })
                {
                    using (var command = new SQLiteCommand("INSERT INTO `Alarm_81` VALUES (@id, @name, @description)", connection))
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
