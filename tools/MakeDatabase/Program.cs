// Makes the database the program reads (Data/PriraDex.sqlite, see IXDELIA.PriraDex.Data.Sqlite's
// DataServiceBase) from its SQL script, encrypted through the same SetPassword call and password
// the program opens it with.
// Usage: MakeDatabase <script.sql> <database file>
namespace MakeDatabase
{
    using System;
    using System.Data.SQLite;
    using System.IO;
    using IXDELIA.PriraDex.Global.Shared.ConstantValues;

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("Usage: MakeDatabase <script.sql> <database file>");
                return 2;
            }

            Make(args[0], args[1]);
            Console.WriteLine($"Made {Path.GetFullPath(args[1])} from {args[0]}.");
            return 0;
        }

        /// <summary>
        /// Replaces the database file with a new one holding what the script creates.
        /// </summary>
        public static void Make(string scriptPath, string databasePath)
        {
            var script = File.ReadAllText(scriptPath);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(databasePath)));
            File.Delete(databasePath);
            using (var connection = new SQLiteConnection($"Data Source={databasePath}"))
            {
                connection.SetPassword(ConstantValues.DefaultDatabasePassword);
                connection.Open();
                using (var command = new SQLiteCommand(script, connection))
                {
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
