/*
 * EtherCAT link to a servo: object values are read and written by expedited SDO transfers through
 * one EtherCat instance shared by every service object and by the EC scan in ServoProvider. The
 * inherited address-based overrides either return 0 or throw NotSupportedException, so callers go
 * through ECCommand, which calls the internal Read and Write with index, subindex and byte count.
 * The slave addressed is the SlaveInfo of the config stored by SetConfig.
 */
using IXDELIA.EtherCatMasterDataLayer;
using IXDELIA.EtherCatMasterDataLayer.ECDataStruct;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXDELIA.PriraDex.Models.Communicate
{
    public class ECCommunicateService : CommunicateService
    {
        /// <summary>
        /// Static, so all EC services and the slave scan share a single master object.
        /// </summary>
        public static readonly EtherCat _etherCat = new EtherCat();

        public ECCommunicateService()
        {

        }

        public override void Dispose()
        {

        }

        /// <summary>
        /// Returns 0 for every address without touching the bus.
        /// </summary>
        public override Task<int> ReadAsync(uint address)
        {
            return Task.FromResult(0);
        }

        public override Task<IEnumerable<int>> ReadRangeAsync(uint startAddress, uint length)
        {
            throw new NotSupportedException();
        }

        public override Task<string> ReadStringAsync(uint startAddress, uint length)
        {
            throw new NotSupportedException();
        }

        public override Task<bool> WriteAsync(uint address, int value)
        {
            throw new NotSupportedException();
        }

        public override Task<bool> WriteAsync(uint address, short value)
        {
            throw new NotSupportedException();
        }

        public override Task<bool> WriteRangeAsync(IEnumerable<Tuple<uint, int>> pair, System.Threading.CancellationTokenSource token)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// No connection step is needed because transfers go through the shared master, so
        /// SetConfig only stores the config and Reconnect does nothing.
        /// </summary>
        protected override void EnsureConnection()
        {

        }

        internal Int32 Read(Int32 index, Int32 subIndex, uint byteCount)
        {
            // The index is sent as a hex string and the subindex as decimal, for the object's
            // size in bytes; the result text is parsed as decimal and throws if not numeric.
            _etherCat.EC_SDO_ExpeditedUpload(_communicateConfig.SlaveInfo, Convert.ToString(index, 16), subIndex.ToString(), byteCount, out String str);
            return Int32.Parse(str);
        }

        internal IEnumerable<Int32> ReadRange(Int32 index, Int32 subIndex, uint length)
        {
            // Asks for 2 * length bytes, then splits the returned text into four-character pieces,
            // each parsed as decimal: "00120345" gives 12 and 345, and a tail shorter than four
            // characters is dropped.
            _etherCat.EC_SDO_ExpeditedUpload(_communicateConfig.SlaveInfo, Convert.ToString(index, 16), subIndex.ToString(), 2 * length, out String str);
            List<Int32> list = new List<int>();
            for (int i = 0; i < str.Length / 4; i++)
            {
                list.Add(Int32.Parse(str.Substring(i * 4, 4)));
            }
            return list;
        }

        internal void Write(Int32 index, Int32 subIndex, uint byteCount, Int32 value)
        {
            // The value goes out as decimal text, with the index in hex and the subindex in
            // decimal as in Read.
            _etherCat.EC_SDO_ExpeditedDownload(_communicateConfig.SlaveInfo, Convert.ToString(index, 16), subIndex.ToString(), byteCount, value.ToString());
        }
    }
}
