// Makes the database the program reads (Data/PriraDex.sqlite, see IXDELIA.PriraDex.Data.Sqlite's
// DataServiceBase) from its SQL script, encrypted through the same SetPassword call and password
// the program opens it with, and, given a folder, the parameter editor's files from its
// "Parameters_<servo number>" tables (Modules\DataJson\<servo number>_Pn.json, see
// IXDELIA.PriraDex.DataSource's DataBinHelper).
// Usage: MakeDatabase <script.sql> <database file> [<parameter files folder>]
namespace MakeDatabase
{
    using System;
    using System.Collections.Generic;
    using System.Data.SQLite;
    using System.IO;
    using IXDELIA.PriraDex.DataSource.Model;
    using IXDELIA.PriraDex.Global.Shared.ConstantValues;
    using IXDELIA.PriraDex.Models.Enums;
    using Newtonsoft.Json;

    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 && args.Length != 3)
            {
                Console.Error.WriteLine("Usage: MakeDatabase <script.sql> <database file> [<parameter files folder>]");
                return 2;
            }

            Make(args[0], args[1]);
            Console.WriteLine($"Made {Path.GetFullPath(args[1])} from {args[0]}.");
            if (args.Length == 3)
            {
                WriteParameterFiles(args[1], args[2]);
                Console.WriteLine($"Wrote the parameter files into {Path.GetFullPath(args[2])}.");
            }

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

        /// <summary>
        /// Writes the rows of each "Parameters_&lt;servo number&gt;" table of the database as the
        /// file the parameter editor reads, "&lt;servo number&gt;_Pn.json", serialized as
        /// DataBinHelper writes it.
        /// </summary>
        public static void WriteParameterFiles(string databasePath, string folder)
        {
            Directory.CreateDirectory(folder);
            using (var connection = new SQLiteConnection($"Data Source={databasePath}"))
            {
                connection.SetPassword(ConstantValues.DefaultDatabasePassword);
                connection.Open();
                var tables = new List<string>();
                using (var reader = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type = 'table'", connection).ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (reader.GetString(0).StartsWith("Parameters_", StringComparison.Ordinal))
                            tables.Add(reader.GetString(0));
                    }
                }

                foreach (var table in tables)
                {
                    var parameters = new List<Parameter>();
                    using (var reader = new SQLiteCommand($"SELECT PrimaryNo, SubNo, Name, Description, DataType, Authority, Address, DefaultValue, MinValue, MaxValue, Unit, Property FROM `{table}` ORDER BY Id", connection).ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            parameters.Add(new Parameter
                            {
                                PrimaryNo = reader.GetInt32(0),
                                SubNo = reader.IsDBNull(1) ? (int?)null : reader.GetInt32(1),
                                Name = reader.GetString(2),
                                Description = reader.IsDBNull(3) ? null : reader.GetString(3),
                                DataType = (DataType)Enum.Parse(typeof(DataType), reader.GetString(4)),
                                Authority = (Authority)Enum.Parse(typeof(Authority), reader.GetString(5)),
                                Address = reader.GetInt32(6),
                                DefaultValue = reader.GetInt64(7),
                                MinValue = reader.GetInt64(8),
                                MaxValue = reader.GetInt64(9),
                                Unit = reader.IsDBNull(10) ? null : reader.GetString(10),
                                Property = (ParameterProperty)reader.GetInt32(11)
                            });
                        }
                    }

                    var path = Path.Combine(folder, table.Substring("Parameters_".Length) + "_Pn.json");
                    File.WriteAllText(path, JsonConvert.SerializeObject(parameters, Formatting.Indented));
                }
            }
        }
    }
}
