using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Global.Shared.Models;

namespace IXDELIA.PriraDex.Models.Communicate
{
    /// <summary>
    /// Serial link: Modbus ASCII holding-register reads and writes through the Data.Modbus device,
    /// on the port, speed, framing and slave address of the config.
    /// </summary>
    public class SerialCommunicateService : CommunicateService
    {
        private readonly Data.Modbus.Modbus _modbus = new Data.Modbus.Modbus();

        public override void Dispose()
        {
            _modbus.Dispose();
        }

        public override Task<int> ReadAsync(uint address)
        {
            return _modbus.ReadAsync(address);
        }

        public override async Task<IEnumerable<int>> ReadRangeAsync(uint startAddress, uint length)
        {
            return await _modbus.ReadAsync(startAddress, length);
        }

        public override async Task<string> ReadStringAsync(uint startAddress, uint length)
        {
            return ConvertAsciiToString(await _modbus.ReadAsync(startAddress, length));
        }

        public override async Task<bool> WriteAsync(uint address, int value)
        {
            await _modbus.WriteAsync(address, value);
            return true;
        }

        public override Task<bool> WriteAsync(uint address, short value)
        {
            return WriteAsync(address, (int)value);
        }

        /// <summary>
        /// Writes the pairs in order; a cancel stops before the next pair and gives false.
        /// </summary>
        public override async Task<bool> WriteRangeAsync(IEnumerable<Tuple<uint, int>> pair, CancellationTokenSource token)
        {
            foreach (var p in pair)
            {
                if (token?.IsCancellationRequested == true)
                    return false;
                await _modbus.WriteAsync(p.Item1, p.Item2);
            }
            return true;
        }

        /// <summary>
        /// Opens, or reopens, the port; it throws when the port cannot be opened.
        /// </summary>
        protected override void EnsureConnection()
        {
            _modbus.SetConfiguration(new Configuration
            {
                PortName = _communicateConfig.COM,
                BaudRate = _communicateConfig.BaudRate,
                Parity = _communicateConfig.Parity,
                DataBits = _communicateConfig.DataBits,
                StopBits = _communicateConfig.StopBits,
                SlaveAddress = _communicateConfig.SlaveAddress
            });
            _modbus.Open();
        }
    }
}
