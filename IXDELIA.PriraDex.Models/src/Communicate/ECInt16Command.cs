/*
 * Reads a 2-byte EtherCAT object and narrows the parsed result to Int16, so 65535 comes back as
 * -1.
 */
using System;
using System.Threading.Tasks;

namespace IXDELIA.PriraDex.Models.Communicate
{
    public sealed class ECInt16Command : ECCommand<short>
    {
        protected sealed override async Task<Int32> InternalReadAsync(ICommunicateService communicateService)
        {
            return (Int16)await base.InternalReadAsync(communicateService);
        }
    }
}
