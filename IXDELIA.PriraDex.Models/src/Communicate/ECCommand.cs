/*
 * Base for commands addressed by an EtherCAT object index and subindex: reads and writes go to the
 * ECCommunicateService methods with the byte size of T from Marshal.SizeOf, so a short command
 * moves 2 bytes and an int command 4. Range reads throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace IXDELIA.PriraDex.Models.Communicate
{
    public abstract class ECCommand<T> : ServoCommand<T>
    {
        public Int32 Index { get; set; }
        public Int32 SubIndex { get; set; }

        protected override Task<Int32> InternalReadAsync(ICommunicateService communicateService)
        {
            return Task.FromResult((communicateService as ECCommunicateService).Read(Index, SubIndex, (uint)Marshal.SizeOf(typeof(T))));
        }

        protected override Task<IEnumerable<Int32>> InternalReadRangeAsync(ICommunicateService communicateService, UInt32 length)
        {
            throw new NotSupportedException();
        }

        protected override Task InternalWriteAsync(ICommunicateService communicateService, Int32 value)
        {
            (communicateService as ECCommunicateService).Write(Index, SubIndex, (uint)Marshal.SizeOf(typeof(T)), value);
            // The write itself is synchronous; a completed task is returned to fit the async
            // signature.
            return Task.FromResult(0);
        }
    }
}
