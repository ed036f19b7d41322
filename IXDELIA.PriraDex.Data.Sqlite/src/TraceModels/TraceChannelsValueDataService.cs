namespace IXDELIA.PriraDex.Data.Sqlite.TraceModels
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Contexts;
    using Dapper;
    using NLog;

    /// <summary>
    /// The recorded trace points. Writes report failure by returning false.
    /// </summary>
    public class TraceChannelsValueDataService
    {
        /// <summary>
        /// GetBatchValue returns the points of this span from the time asked for.
        /// </summary>
        public static readonly TimeSpan BatchSpan = TimeSpan.FromSeconds(10);

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public async Task<int> GetAllCount()
        {
            using (var connection = TraceContext.OpenConnection())
            {
                return await connection.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM TraceChannelsSampleValue");
            }
        }

        /// <summary>
        /// Stores all the points in one transaction, so either all are stored or none.
        /// </summary>
        public bool InsertBatchValue(List<TraceChannelsSampleValue> values)
        {
            try
            {
                using (var connection = TraceContext.OpenConnection())
                using (var transaction = connection.BeginTransaction())
                {
                    connection.Execute(
                        "INSERT INTO TraceChannelsSampleValue " +
                        "(Channel1Data, Channel2Data, Channel3Data, Channel4Data, GenerateDateTime, GenarateTime) " +
                        "VALUES (@Channel1Data, @Channel2Data, @Channel3Data, @Channel4Data, @GenerateDateTime, @GenarateTime)",
                        values,
                        transaction);
                    transaction.Commit();
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to insert trace values.");
                return false;
            }
        }

        public bool DeleteAllValue()
        {
            try
            {
                using (var connection = TraceContext.OpenConnection())
                {
                    connection.Execute("DELETE FROM TraceChannelsSampleValue");
                    return true;
                }
            }
            catch (Exception e)
            {
                Logger.Error(e, "Failed to delete trace values.");
                return false;
            }
        }

        /// <summary>
        /// The points sampled from the given time (ticks) for BatchSpan, in time order.
        /// </summary>
        public IEnumerable<TraceChannelsSampleValue> GetBatchValue(long ticks)
        {
            using (var connection = TraceContext.OpenConnection())
            {
                return connection.Query<TraceChannelsSampleValue>(
                    "SELECT * FROM TraceChannelsSampleValue WHERE GenarateTime >= @from AND GenarateTime < @to ORDER BY GenarateTime",
                    new { from = ticks, to = ticks + BatchSpan.Ticks }).ToList();
            }
        }

        /// <summary>
        /// The ticks of the first and the last point; (0, 0) when nothing is stored.
        /// </summary>
        public Tuple<long, long> GetTimeRange()
        {
            using (var connection = TraceContext.OpenConnection())
            {
                var range = connection.QuerySingle(
                    "SELECT MIN(GenarateTime) AS First, MAX(GenarateTime) AS Last FROM TraceChannelsSampleValue");
                return Tuple.Create((long?) range.First ?? 0L, (long?) range.Last ?? 0L);
            }
        }
    }
}
