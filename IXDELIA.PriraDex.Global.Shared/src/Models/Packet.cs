using System.Collections.Generic;
using System.Linq;
using static IXDELIA.PriraDex.Global.Shared.ConstantValues.ConstantValues;

namespace IXDELIA.PriraDex.Global.Shared.Models
{
    /// <summary>
    /// One register value to transfer. A head packet carries the registers that follow it as
    /// Neighbors, so one request reads or writes them all.
    /// </summary>
    public class Packet
    {
        public Packet(uint address, int value)
        {
            Address = address;
            Value = value;
        }

        public uint Address { get; }

        public int Value { get; set; }

        public List<Packet> Neighbors { get; } = new List<Packet>();

        /// <summary>
        /// Sorts the packets by address and joins each run of consecutive addresses into one head
        /// packet with at most CommunicationMaxNeighborCount neighbours. A repeated address keeps
        /// the first packet.
        /// </summary>
        public static IEnumerable<Packet> Compress(IEnumerable<Packet> packets)
        {
            var result = new List<Packet>();
            Packet head = null;
            foreach (var packet in packets.GroupBy(p => p.Address).Select(g => g.First()).OrderBy(p => p.Address))
            {
                if (head != null
                    && packet.Address == head.Address + head.Neighbors.Count + 1
                    && head.Neighbors.Count < CommunicationMaxNeighborCount)
                {
                    head.Neighbors.Add(packet);
                    continue;
                }

                head = packet;
                result.Add(head);
            }

            return result;
        }
    }
}
