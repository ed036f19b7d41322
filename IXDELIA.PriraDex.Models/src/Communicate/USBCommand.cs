/*
 * Base for commands addressed by a 16-bit register number on the USB link: read, range read and
 * write each cast the service to USBCommunicateService and forward to its address-based method, so
 * the type parameter does not change what is sent.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IXDELIA.PriraDex.Models.Communicate
{
    public abstract class USBCommand<T> : ServoCommand<T>
    {
        public ushort Address { get; set; }
        protected override async Task<int> InternalReadAsync(ICommunicateService communicateService)
        {
            return await (communicateService as USBCommunicateService).ReadAsync((uint)Address);
        }

        protected override async Task<IEnumerable<int>> InternalReadRangeAsync(ICommunicateService communicateService, uint length)
        {
            return await (communicateService as USBCommunicateService).ReadRangeAsync((uint)Address, length);
        }

        protected override async Task InternalWriteAsync(ICommunicateService communicateService, int value)
        {
            await (communicateService as USBCommunicateService).WriteAsync((uint)Address, value);
        }
    }
}
