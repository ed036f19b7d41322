/*
 * Tests the trace tables through their two data services. The sample values service inserts a
 * batch, counts it, reports its time span, returns a batch from a start tick and empties the
 * table. The sample type service keeps only the most recently set channel names. The values test
 * empties its table first, so its counts do not depend on rows left by earlier runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Data.Sqlite.TraceModels;
using Xunit;

namespace PriraDex.Tests.DataSqlite
{
    public class TraceDataServiceTests
    {
        [Fact]
        public async Task InsertsABatchCountsReadsByTimeAndDeletesAll()
        {
            var service = new TraceChannelsValueDataService();
            Assert.True(service.DeleteAllValue());
            var start = new DateTime(2024, 5, 1, 12, 0, 0);
            var values = Enumerable.Range(0, 30).Select(i => new TraceChannelsSampleValue
            {
                Channel1Data = i, Channel4Data = -i, GenerateDateTime = start.AddSeconds(i), GenarateTime = start.AddSeconds(i).Ticks
            }).ToList();

            Assert.True(service.InsertBatchValue(values));

            Assert.Equal(30, await service.GetAllCount());
            Assert.Equal(Tuple.Create(start.Ticks, start.AddSeconds(29).Ticks), service.GetTimeRange());
            // The thirty samples are one second apart. From the tick of second 5, the batch is
            // expected to hold ten samples with Channel1Data 5 through 14. The test also reads
            // back sample 5's time and its negated Channel4Data.
            var batch = service.GetBatchValue(start.AddSeconds(5).Ticks).ToList();
            Assert.Equal(Enumerable.Range(5, 10).Select(i => (double) i), batch.Select(v => v.Channel1Data));
            Assert.Equal(start.AddSeconds(5), batch[0].GenerateDateTime);
            Assert.Equal(-5, batch[0].Channel4Data);

            Assert.True(service.DeleteAllValue());
            Assert.Equal(0, await service.GetAllCount());
            Assert.Equal(Tuple.Create(0L, 0L), service.GetTimeRange());
        }

        [Fact]
        public void KeepsTheLastChannelNamesWithUnsetChannelsAsNull()
        {
            var service = new TraceSampleTypeDataService();
            Assert.True(service.SetNewSampleTypeName(new TraceSampleTypeTable { Channel1Name = "Old" }));

            // The second call replaces the first, so Channel1Name "Old" is not kept. Every channel
            // this call leaves unset reads back as the text "NULL", not as a null reference.
            Assert.True(service.SetNewSampleTypeName(new TraceSampleTypeTable { Channel2Name = "Speed", Channel2Unit = "rpm" }));

            var names = service.GetTraceSampleTypeNames();
            Assert.Equal(new[] { "NULL", "Speed", "NULL", "NULL" }, new[] { names.Channel1Name, names.Channel2Name, names.Channel3Name, names.Channel4Name });
            Assert.Equal("rpm", names.Channel2Unit);
        }
    }
}
