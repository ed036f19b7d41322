/*
 * Abstract base for a link to a servo drive: subclasses supply raw address-based reads and writes
 * plus the connection step, while the command-based methods pass the service itself to a
 * ServoCommand, which calls back into the concrete subclass. The config must be given through
 * SetConfig before use, since that call stores it and then runs EnsureConnection; Reconnect reruns
 * that step with whatever config is stored.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace IXDELIA.PriraDex.Models.Communicate
{
    public abstract class CommunicateService : ICommunicateService
    {
        /// <summary>
        /// Assigned only by SetConfig, so it stays null until that call.
        /// </summary>
        protected CommunicateConfig _communicateConfig;

        public abstract void Dispose();

        [Obsolete("Use ReadAsync(ServoCommand servoCommand) instead")]
        public abstract Task<int> ReadAsync(uint address);

        [Obsolete("Use ReadRangeAsync(ServoCommand servoCommand, UInt32 length instead")]
        public abstract Task<IEnumerable<int>> ReadRangeAsync(UInt32 startAddress, UInt32 length);

        public abstract Task<string> ReadStringAsync(UInt32 startAddress, UInt32 length);

        [Obsolete("Use WriteAsync(ServoCommand servoCommand, Int32 value) instead")]
        public abstract Task<bool> WriteAsync(uint address, int value);

        [Obsolete("Use WriteAsync(ServoCommand servoCommand, Int32 value) instead")]
        public abstract Task<bool> WriteAsync(uint address, short value);

        [Obsolete("Use xxx instead")]
        public abstract Task<bool> WriteRangeAsync(IEnumerable<Tuple<uint, int>> pair, System.Threading.CancellationTokenSource token);

        public async Task<int> ReadAsync(ServoCommand servoCommand)
        {
            return await servoCommand.ReadAsync(this);
        }

        public async Task<IEnumerable<int>> ReadRangeAsync(ServoCommand servoCommand, uint length)
        {
            return await servoCommand.ReadRangeAsync(this, length);
        }

        public void SetConfig(CommunicateConfig communicateConfig)
        {
            _communicateConfig = communicateConfig;
            EnsureConnection();
        }

        /// <summary>
        /// Reports true whenever the awaited command write completes; a failing write surfaces as
        /// an exception from that await instead of a false result.
        /// </summary>
        public async Task<bool> WriteAsync(ServoCommand servoCommand, int value)
        {
            await servoCommand.WriteAsync(this, value);
            return true;
        }

        /// <summary>
        /// Each value carries two characters, high byte first, and bits above the low 16 are
        /// ignored: 0x4142 gives "AB", and trailing NUL characters from padding are removed at the
        /// end.
        /// </summary>
        protected string ConvertAsciiToString(IEnumerable<int> values)
        {
            var builder = new StringBuilder();

            foreach (var value in values)
            {
                var first = ((value & 0xFF00) >> 8);
                var second = (value & 0xFF);
                builder.Append(Convert.ToChar(first));
                builder.Append(Convert.ToChar(second));
            }

            return builder.ToString().TrimEnd('\0');
        }

        /// <summary>
        /// Runs after SetConfig has stored the config, so implementations can read
        /// _communicateConfig here.
        /// </summary>
        protected abstract void EnsureConnection();

        public void Reconnect()
        {
            EnsureConnection();
        }
    }
}
