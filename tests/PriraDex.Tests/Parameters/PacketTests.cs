using System.Linq;
using IXDELIA.PriraDex.Parameters.DataModels;
using Xunit;

namespace PriraDex.Tests.Parameters
{
    /// <summary>
    /// The batches the parameter pages read and write in: one range call per head packet.
    /// </summary>
    public class PacketTests
    {
        private static string Batches(uint[] addresses, uint step = 1, uint max = 9) =>
            string.Join(" ", Packet.Compress(addresses.Select(a => new Packet(a, 0)), step, max)
                .Select(h => string.Join(",", new[] { h.Address }.Concat(h.Neighbors.Select(n => n.Address)))));

        [Fact]
        public void ConsecutiveAddressesGoInOneBatchUpToTheNeighborLimit()
        {
            // Serial: one register per parameter; a main parameter and its sub-parameters share one address.
            Assert.Equal("10,11,12 14", Batches(new uint[] { 14, 12, 10, 11, 11 }));
            Assert.Equal("0,1,2,3,4,5,6,7,8,9 10", Batches(Enumerable.Range(0, 11).Select(i => (uint)i).ToArray()));
            // USB: two registers per parameter, at most 5 neighbors.
            Assert.Equal("496,498,500,502,504,506 508 511", Batches(new uint[] { 496, 498, 500, 502, 504, 506, 508, 511 }, 2, 5));
        }
    }
}
