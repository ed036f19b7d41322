using System.Collections.Generic;
using System.Linq;
using IXDELIA.PriraDex.Models;

namespace IXDELIA.PriraDex.Parameters.DataModels
{
    /// <summary>
    /// One address and its value in a batched read or write. A head packet carries the packets at
    /// the addresses that follow it as Neighbors, so the head and its neighbors go in one range call.
    /// </summary>
    public class Packet
    {
        public Packet(uint address, long value)
        {
            Address = address;
            Value = value;
        }

        public uint Address { get; }

        public long Value { get; set; }

        public List<Packet> Neighbors { get; } = new List<Packet>();

        /// <summary>
        /// Orders the packets by address, keeps the first of a repeated address, and joins each
        /// packet to the head before it while its address is addressStep past the last one joined
        /// and the head holds fewer than maxNeighborCount neighbors. Serial servos keep one register
        /// per parameter (step 1); USB servos two (step 2).
        /// </summary>
        public static IEnumerable<Packet> Compress(IEnumerable<Packet> packets, uint addressStep = 1,
            uint maxNeighborCount = ConstantValues.CommunicationMaxNeighborCount)
        {
            var result = new List<Packet>();
            Packet head = null;
            foreach (var packet in packets.GroupBy(p => p.Address).Select(g => g.First()).OrderBy(p => p.Address))
            {
                if (head != null
                    && packet.Address == head.Address + addressStep * (head.Neighbors.Count + 1)
                    && head.Neighbors.Count < maxNeighborCount)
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
