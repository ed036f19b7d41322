/*
 * Maps a serial command onto the communication service: reads, range reads and writes all go to
 * the service's async calls at this one register address.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXDELIA.PriraDex.Models.Communicate
{
    /// <summary>
    /// Serial command addressed by a 16-bit register address.
    /// </summary>
    public abstract class SerialCommand<T> : ServoCommand<T>
    {
        public ushort Address { get; set; }

        protected override async Task<int> InternalReadAsync(ICommunicateService communicateService)
        {
            // The request size is not derived from T, unlike the EtherCAT command, so the service
            // alone decides how much it reads.
            return await communicateService.ReadAsync((uint)Address);
        }

        protected override async Task<IEnumerable<int>> InternalReadRangeAsync(ICommunicateService communicateService, uint length)
        {
            return await communicateService.ReadRangeAsync((uint)Address, length);
        }

        protected override async Task InternalWriteAsync(ICommunicateService communicateService, int value)
        {
            await communicateService.WriteAsync((uint)Address, value);
        }
    }
}
