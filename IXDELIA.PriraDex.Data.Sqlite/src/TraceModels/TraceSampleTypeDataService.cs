/*
 * Each call opens its own connection through TraceContext, which also creates the tables, so
 * neither method depends on earlier setup. Reads hand back an object even for an empty table, and
 * the write runs its delete and insert in one transaction.
 */
namespace IXDELIA.PriraDex.Data.Sqlite.TraceModels
{
    using System;
    using Contexts;
    using Dapper;
    using NLog;

    /// <summary>
    /// The channel names and units of the last recording: one row, replaced by each recording.
    /// </summary>
    public class TraceSampleTypeDataService
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The stored names; with none stored, every channel reads "NULL".
        /// </summary>
        public TraceSampleTypeTable GetTraceSampleTypeNames()
        {
            using (var connection = TraceContext.OpenConnection())
            {
                // If more than one row is present, only the first one returned is used.
                return connection.QueryFirstOrDefault<TraceSampleTypeTable>("SELECT * FROM TraceSampleTypeTable")
                       ?? new TraceSampleTypeTable();
            }
        }

        public bool SetNewSampleTypeName(TraceSampleTypeTable table)
        {
            try
            {
                using (var connection = TraceContext.OpenConnection())
                using (var transaction = connection.BeginTransaction())
                {
                    // Deleting first keeps the table at one row. If the insert fails, the
                    // uncommitted transaction is rolled back on dispose and the old row stays.
                    connection.Execute("DELETE FROM TraceSampleTypeTable", transaction: transaction);
                    connection.Execute(
                        "INSERT INTO TraceSampleTypeTable " +
                        "(Channel1Name, Channel2Name, Channel3Name, Channel4Name, Channel1Unit, Channel2Unit, Channel3Unit, Channel4Unit) " +
                        "VALUES (@Channel1Name, @Channel2Name, @Channel3Name, @Channel4Name, @Channel1Unit, @Channel2Unit, @Channel3Unit, @Channel4Unit)",
                        table,
                        transaction);
                    transaction.Commit();
                    return true;
                }
            }
            catch (Exception e)
            {
                // Failures, including a failed open, are logged and reported as false rather than
                // thrown.
                Logger.Error(e, "Failed to save trace channel names.");
                return false;
            }
        }
    }
}
