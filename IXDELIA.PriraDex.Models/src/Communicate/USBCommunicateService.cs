using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Data.Usb;
using Prism.Events;

namespace IXDELIA.PriraDex.Models.Communicate
{
    /// <summary>
    /// USB link: Modbus ASCII frames (function 03 read, 06 write) exchanged with the drive's bulk
    /// device through Data.Usb. Every exchange is published as a USBCommunicateEvent, request
    /// first, for the communication monitor.
    /// </summary>
    public class USBCommunicateService : CommunicateService
    {
        private readonly Usb _usb;
        private readonly IEventAggregator _eventAggregator;

        public USBCommunicateService(Usb usb, IEventAggregator eventAggregator)
        {
            _usb = usb;
            _eventAggregator = eventAggregator;
        }

        public override void Dispose()
        {
            _usb.Dispose();
        }

        public override async Task<int> ReadAsync(uint address)
        {
            return (await ReadRangeAsync(address, 1)).First();
        }

        /// <summary>
        /// The reply must be ":", slave, 03, the byte count 2 * length, the registers high byte
        /// first and a right LRC; anything else throws IOException.
        /// </summary>
        public override async Task<IEnumerable<int>> ReadRangeAsync(uint startAddress, uint length)
        {
            var reply = await _usb.ReadExecuteByUsb(startAddress.ToString("X4"), (int)length);
            Publish($"0103{startAddress:X4}{length:X4}", reply);
            var message = CheckReply(reply, 0x03);
            if (message.Length != 3 + length * 2 || message[2] != length * 2)
            {
                throw new IOException($"Read reply holds {message.Length - 3} data bytes, expected {length * 2}.");
            }

            var values = new int[length];
            for (var i = 0; i < length; i++)
            {
                values[i] = (message[3 + i * 2] << 8) | message[4 + i * 2];
            }
            return values;
        }

        public override async Task<string> ReadStringAsync(uint startAddress, uint length)
        {
            return ConvertAsciiToString(await ReadRangeAsync(startAddress, length));
        }

        /// <summary>
        /// Writes the low 16 bits of value; the drive answers with an echo of the request, and any
        /// other reply throws IOException.
        /// </summary>
        public override async Task<bool> WriteAsync(uint address, int value)
        {
            var reply = await _usb.WriteExecuteByUsb(address.ToString("X4"), 1, ((ushort)value).ToString("X4"));
            Publish($"0106{address:X4}{(ushort)value:X4}", reply);
            var message = CheckReply(reply, 0x06);
            if (message.Length != 6 || ((message[2] << 8) | message[3]) != (ushort)address || ((message[4] << 8) | message[5]) != (ushort)value)
            {
                throw new IOException($"Write reply does not echo the write of register {address}.");
            }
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
                await WriteAsync(p.Item1, p.Item2);
            }
            return true;
        }

        /// <summary>
        /// Usb opens the first bulk device when it is made; after a Close the device is looked up
        /// again. With no device this throws IOException.
        /// </summary>
        protected override void EnsureConnection()
        {
            if (_usb.SelectedUsbDevice == null)
            {
                _usb.UsbDevicesList = _usb.FindAll();
            }
            if (!_usb.IsOpen)
            {
                _usb.Open();
            }
        }

        /// <summary>
        /// Checks the frame (":" hex characters, LRC, CR LF) and the function code, and gives the
        /// message bytes without the LRC. An exception reply (function | 0x80) throws with its code.
        /// </summary>
        private static byte[] CheckReply(string reply, byte function)
        {
            if (reply == null || reply.Length < 5 || reply[0] != ':' || !reply.EndsWith("\r\n"))
            {
                throw new IOException("No valid reply from the USB device.");
            }

            byte[] bytes;
            try
            {
                bytes = ModBus.ConvertAsciiToBytes(Encoding.ASCII.GetBytes(reply.Substring(1, reply.Length - 3)));
            }
            catch (ArgumentException ex)
            {
                throw new IOException("Reply is no hex frame.", ex);
            }

            // The LRC makes the sum of all bytes, itself included, zero.
            if (bytes.Length < 3 || bytes.Sum(b => b) % 256 != 0)
            {
                throw new IOException("Reply LRC is wrong.");
            }
            if (bytes[1] == (function | 0x80))
            {
                throw new IOException($"The drive refused function {function:X2} with exception code {bytes[2]}.");
            }
            if (bytes[1] != function)
            {
                throw new IOException($"Reply is for function {bytes[1]:X2}, expected {function:X2}.");
            }
            return bytes.Take(bytes.Length - 1).ToArray();
        }

        private void Publish(string request, string reply)
        {
            _eventAggregator.GetEvent<USBCommunicateEvent>().Publish(new USBCommunicateEventArgs(reply?.Trim(':', '\r', '\n'), request));
        }
    }
}
