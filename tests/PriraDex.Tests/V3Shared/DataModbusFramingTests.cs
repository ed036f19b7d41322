using System;
using System.IO.Ports;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Modbus.Device;
using Xunit;
using ModbusDevice = IXDELIA.PriraDex.Data.Modbus.Modbus;

namespace PriraDex.Tests.V3Shared
{
    /// <summary>
    /// The earlier version's Modbus device (035) reading and writing holding registers, as the
    /// bytes reach the serial line. The line is a pseudo terminal: the device's port is its slave
    /// end, the test answers as the drive on its master end.
    /// </summary>
    public class DataModbusFramingTests : IDisposable
    {
        private readonly PseudoTerminal _line = new PseudoTerminal();
        private readonly ModbusDevice _device;

        public DataModbusFramingTests()
        {
            _device = _line.OpenDevice();
        }

        public void Dispose()
        {
            _device.Dispose();
            _line.Dispose();
        }

        [Fact]
        public async Task ReadsHoldingRegistersAsUnsignedValues()
        {
            var read = _device.ReadAsync(0x0901, 2);
            Assert.Equal(":010309010002F0\r\n", _line.ReadFrame());
            _line.Write(":0103040005800073\r\n");
            Assert.Equal(new[] { 5, 0x8000 }, await read);

            var single = _device.ReadAsync(0xE000);
            Assert.Equal(":0103E00000011B\r\n", _line.ReadFrame());
            _line.Write(":0103020001F9\r\n");
            Assert.Equal(1, await single);
        }

        [Fact]
        public async Task WritesOneValueAsSingleRegisterAndSeveralAsMultiple()
        {
            // A negative value goes out as its 16-bit two's complement.
            var single = _device.WriteAsync(0x0100, -1);
            Assert.Equal(":01060100FFFFFA\r\n", _line.ReadFrame());
            _line.Write(":01060100FFFFFA\r\n");
            await single;

            var one = _device.WriteAsync(0x0100, new[] { 7 });
            Assert.Equal(":010601000007F1\r\n", _line.ReadFrame());
            _line.Write(":010601000007F1\r\n");
            await one;

            var several = _device.WriteAsync(0x0200, new[] { 1, 2 });
            Assert.Equal(":0110020000020400010002E4\r\n", _line.ReadFrame());
            _line.Write(":011002000002EB\r\n");
            await several;
        }

        /// <summary>
        /// A Linux pseudo terminal. Mono's SerialPort.Open sets the RTS line, which a pseudo
        /// terminal lacks, so the port stream is opened here as Mono opens it and handed to the
        /// device in place of its Open: port and master, with the device's transport settings.
        /// </summary>
        private sealed class PseudoTerminal : IDisposable
        {
            private const int ReadWrite = 2;
            private const int NoControllingTerminal = 0x100;
            private const int SetStatusFlags = 4;
            private const int NonBlocking = 0x800;
            private readonly int _master;
            private readonly string _slaveName;

            public PseudoTerminal()
            {
                _master = posix_openpt(ReadWrite | NoControllingTerminal);
                Assert.True(_master >= 0 && grantpt(_master) == 0 && unlockpt(_master) == 0);
                _slaveName = Marshal.PtrToStringAnsi(ptsname(_master));
                // Reads of the drive's end give up after a while, so a device that sends nothing
                // fails the test instead of hanging it.
                fcntl(_master, SetStatusFlags, NonBlocking);
            }

            public ModbusDevice OpenDevice()
            {
                var port = new SerialPort(_slaveName, 4800, Parity.Odd, 8, StopBits.One);
                var streamType = typeof(SerialPort).Assembly.GetType("System.IO.Ports.SerialPortStream");
                var stream = FormatterServices.GetUninitializedObject(streamType);
                var fd = open(_slaveName, ReadWrite | NoControllingTerminal);
                Assert.True(fd >= 0);
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic;
                streamType.GetMethod("set_attributes", flags).Invoke(null, new object[] { fd, 4800, Parity.Odd, 8, StopBits.One, Handshake.None });
                streamType.GetField("fd", flags).SetValue(stream, fd);
                streamType.GetField("read_timeout", flags).SetValue(stream, 2000);
                streamType.GetField("write_timeout", flags).SetValue(stream, 2000);
                typeof(SerialPort).GetField("stream", flags).SetValue(port, stream);
                typeof(SerialPort).GetField("is_open", flags).SetValue(port, true);

                var device = new ModbusDevice();
                var master = ModbusSerialMaster.CreateAscii(port);
                master.Transport.Retries = 0;
                typeof(ModbusDevice).GetField("_serialPort", flags).SetValue(device, port);
                typeof(ModbusDevice).GetField("_master", flags).SetValue(device, master);
                return device;
            }

            /// <summary>One frame the device sent, up to its CR LF.</summary>
            public string ReadFrame()
            {
                var text = new StringBuilder();
                var buffer = new byte[1];
                var deadline = DateTime.UtcNow.AddSeconds(5);
                while (!text.ToString().EndsWith("\r\n"))
                {
                    if (read(_master, buffer, (IntPtr)1) == 1)
                    {
                        text.Append((char)buffer[0]);
                    }
                    else
                    {
                        Assert.True(DateTime.UtcNow < deadline, "No frame, got: " + text);
                        Thread.Sleep(5);
                    }
                }

                return text.ToString();
            }

            public void Write(string frame)
            {
                var bytes = Encoding.ASCII.GetBytes(frame);
                Assert.Equal(bytes.Length, write(_master, bytes, (IntPtr)bytes.Length));
            }

            public void Dispose()
            {
                close(_master);
            }

            [DllImport("libc")] private static extern int posix_openpt(int flags);
            [DllImport("libc")] private static extern int grantpt(int fd);
            [DllImport("libc")] private static extern int unlockpt(int fd);
            [DllImport("libc")] private static extern IntPtr ptsname(int fd);
            [DllImport("libc")] private static extern int open(string path, int flags);
            [DllImport("libc")] private static extern int close(int fd);
            [DllImport("libc")] private static extern int fcntl(int fd, int command, int flags);
            [DllImport("libc")] private static extern int read(int fd, byte[] buffer, IntPtr count);
            [DllImport("libc")] private static extern int write(int fd, byte[] buffer, IntPtr count);
        }
    }
}
