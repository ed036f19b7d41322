namespace IXDELIA.PriraDex.Data.Sqlite.Contexts
{
    using System.Data.SQLite;
    using System.IO;
    using Dapper;
    using Global.Shared;

    /// <summary>
    /// The trace recorder's own store, Data/Trace.sqlite beside the shipped database. Unlike that
    /// one it is written by the program: the file and its two tables are made on first use.
    /// </summary>
    public static class TraceContext
    {
        private const string CreateTables =
            "CREATE TABLE IF NOT EXISTS TraceChannelsSampleValue (" +
            "Channel1Data REAL, Channel2Data REAL, Channel3Data REAL, Channel4Data REAL, " +
            "GenerateDateTime DATETIME, GenarateTime INTEGER); " +
            "CREATE TABLE IF NOT EXISTS TraceSampleTypeTable (" +
            "Channel1Name TEXT, Channel2Name TEXT, Channel3Name TEXT, Channel4Name TEXT, " +
            "Channel1Unit TEXT, Channel2Unit TEXT, Channel3Unit TEXT, Channel4Unit TEXT);";

        public static string GetDatabasePath()
        {
            return Path.Combine(Methods.GetCurrentDirectory(), "Data", "Trace.sqlite");
        }

        /// <summary>
        /// Opens a connection to the store; the caller disposes it.
        /// </summary>
        public static SQLiteConnection OpenConnection()
        {
            var filePath = GetDatabasePath();
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            var connection = new SQLiteConnection($"Data Source={filePath}");
            connection.Open();
            connection.Execute(CreateTables);
            return connection;
        }
    }
}
