/*
 * Tests the USB link and the Modbus framing without hardware. RecordingDevice takes the place of a
 * USB device on the bulk endpoints: it keeps every written frame, answers reads from a queue, or
 * fails in both directions on demand. The Usb class is pointed at it through SelectedUsbDevice.
 * The Modbus tests check the LRC checksum and how GetMessages cuts data into frames: one frame per
 * character, plus a closing frame carrying the CRC-16.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Data.Usb;
using LibUsbDotNet;
using LibUsbDotNet.Info;
using LibUsbDotNet.Main;
using Xunit;

namespace PriraDex.Tests.DataUsb
{
    /// <summary>A device on the bulk endpoints: records what is written, answers each read with the next reply.</summary>
    internal class RecordingDevice : UsbDevice
    {
        /// <summary>
        /// Each write is recorded before the failure check, so failed attempts are counted too.
        /// </summary>
        public readonly List<string> Written = new List<string>();
        public readonly Queue<string> Replies = new Queue<string>();
        public bool Fails;

        public override bool IsOpen => true;
        public override UsbDeviceInfo Info => null;
        public override bool Open() => true;
        public override bool Close() => true;
        public override UsbEndpointReader OpenEndpointReader(ReadEndpointID readEndpointID) => new Reader(this);
        public override UsbEndpointWriter OpenEndpointWriter(WriteEndpointID writeEndpointID) => new Writer(this);

        private class Reader : UsbEndpointReader
        {
            private readonly RecordingDevice _device;
            public Reader(RecordingDevice device) { _device = device; }

            public override ErrorCode Read(byte[] buffer, int offset, int count, int timeout, out int transferLength)
            {
                transferLength = 0;
                // On failure nothing is dequeued, so a failing device needs no queued replies.
                // Otherwise an empty queue makes Dequeue throw.
                if (_device.Fails) return (ErrorCode)(-1);
                var reply = Encoding.ASCII.GetBytes(_device.Replies.Dequeue());
                reply.CopyTo(buffer, offset);
                transferLength = reply.Length;
                return ErrorCode.None;
            }
        }

        private class Writer : UsbEndpointWriter
        {
            private readonly RecordingDevice _device;
            public Writer(RecordingDevice device) { _device = device; }

            public override ErrorCode Write(byte[] buffer, int offset, int count, int timeout, out int transferLength)
            {
                _device.Written.Add(Encoding.ASCII.GetString(buffer, offset, count));
                transferLength = _device.Fails ? 0 : count;
                return _device.Fails ? (ErrorCode)(-1) : ErrorCode.None;
            }
        }
    }

    public class UsbTests
    {
        private static (Usb, RecordingDevice) UsbOnDevice()
        {
            var usb = new Usb(null);
            var device = new RecordingDevice();
            usb.SelectedUsbDevice = new UsbDeviceInstance(device);
            return (usb, device);
        }

        [Fact]
        public async Task A_device_failing_every_transfer_is_tried_four_times_then_gives_null()
        {
            var (usb, device) = UsbOnDevice();
            device.Fails = true;

            Assert.Null(await usb.ReadExecuteByUsb("0F01"));
            // Four recorded writes and no reply mean the read is attempted four times before
            // ReadExecuteByUsb gives up with null.
            Assert.Equal(4, device.Written.Count);
        }
    }

    public class ModBusTests
    {
        private static string Ascii(byte[] bytes) => Encoding.ASCII.GetString(bytes);

        [Fact]
        public void Lrc_of_a_known_message()
        {
            // Read holding register 0 of slave 1: 01 03 00 00 00 01, sum 5, LRC FB.
            Assert.Equal("FB", Ascii(ModBus.GetLrc(Encoding.ASCII.GetBytes("010300000001"))));
            // Bytes 01 00 FF sum to 0x100, whose low byte is 0. The two's complement of 0 is 0
            // again, so the LRC is "00".
            Assert.Equal("00", Ascii(ModBus.GetLrc(Encoding.ASCII.GetBytes("0100FF"))));
        }

        [Fact]
        public void Get_messages_sends_one_character_per_frame_then_the_crc_of_the_whole_data()
        {
            var data = "010300000001";
            var messages = ModBus.GetMessages(Encoding.ASCII.GetBytes(data)).Select(Ascii).ToList();

            // Each data character gets one frame, and a closing frame follows. Twelve characters
            // therefore give thirteen frames, the last at index 12. Its trailing 3A is the LRC of
            // 01 06 30 01 84 0A, whose sum is C6.
            Assert.Equal(data.Length + 1, messages.Count);
            // Function 10 to register 13C0 (5056), then the data character itself.
            Assert.Equal(":011013C00000000" + "1C\r\n", messages[0]);
            Assert.Equal(":011013C00000001" + "0C\r\n", messages[11]);
            // Index 15 of each frame, right after the colon and the fourteen-character prefix,
            // carries the data character at the same position.
            Assert.All(messages.Take(data.Length).Select((m, i) => m[15] == data[i]), Assert.True);
            // Function 06 to register 3001 with the CRC-16 of bytes 01 03 00 00 00 01 (84 0A, low byte first).
            Assert.Equal(":01063001840A3A\r\n", messages[12]);
        }
    }
}
