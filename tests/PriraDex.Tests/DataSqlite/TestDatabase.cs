using System;
using System.Data.SQLite;
using System.IO;
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.ConstantValues;

namespace PriraDex.Tests.DataSqlite
{
    /// <summary>
    /// The program's database, made once per test run at the place the program reads it
    /// (Data/PriraDex.sqlite beside IXDELIA.PriraDex.Global.Shared.dll) by the shipped step
    /// (tools/MakeDatabase) from the shipped script (copied beside the tests), plus one table of a series-level number
    /// (IoConfig_20) for the parent fallback.
    /// </summary>
    public static class TestDatabase
    {
        private static readonly Lazy<string> Made = new Lazy<string>(Make);

        public static string EnsureMade() => Made.Value;

        private static string Make()
        {
            var databasePath = Path.Combine(Methods.GetCurrentDirectory(), "Data", "PriraDex.sqlite");
            MakeDatabase.Program.Make(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PriraDex.sql"), databasePath);
            using (var connection = new SQLiteConnection($"Data Source={databasePath}"))
            {
                connection.SetPassword(ConstantValues.DefaultDatabasePassword);
                connection.Open();
                new SQLiteCommand(
                    "CREATE TABLE IoConfig_20 (Id INTEGER, Name TEXT, Type TEXT); " +
                    "INSERT INTO IoConfig_20 VALUES (0, 'Series 20 input', 'Di');",
                    connection).ExecuteNonQuery();
            }

            return databasePath;
        }
    }
}
