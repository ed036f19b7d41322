/*
 * Contract of a link to one drive: register reads and writes by address or configured command, a
 * string read, and an ordered, cancellable batch write.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace IXDELIA.PriraDex.Models.Communicate
{
    /// <summary>
    /// A link to one drive: register reads and writes by address, or by a configured command.
    /// </summary>
    public interface ICommunicateService : IDisposable
    {
        Task<int> ReadAsync(uint address);
        Task<int> ReadAsync(ServoCommand servoCommand);
        Task<IEnumerable<int>> ReadRangeAsync(uint startAddress, uint length);
        Task<IEnumerable<int>> ReadRangeAsync(ServoCommand servoCommand, uint length);
        Task<string> ReadStringAsync(uint startAddress, uint length);
        Task<bool> WriteAsync(uint address, int value);
        /// <summary>
        /// SerialCommunicateService and USBCommunicateService widen the short to int; over USB, -1
        /// goes out as FFFF.
        /// </summary>
        Task<bool> WriteAsync(uint address, short value);
        Task<bool> WriteAsync(ServoCommand servoCommand, int value);
        /// <summary>
        /// Each pair is address then value; SerialCommunicateService and USBCommunicateService
        /// treat a null token as never cancelled.
        /// </summary>
        Task<bool> WriteRangeAsync(IEnumerable<Tuple<uint, int>> pair, CancellationTokenSource token);
        void SetConfig(CommunicateConfig communicateConfig);
        void Reconnect();
    }
}
