// Stand-in for NModbus's serial transport (old NModbus4 API, namespace Modbus.IO), which is not
// served. It does the real work: Modbus ASCII framing (':' + hex characters + LRC + CR LF) of each
// request over the SerialPort it is given, reading and checking the response frame, with timeouts
// and retries. Only what the project calls is here.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Text;

namespace Modbus.IO
{
    /// <summary>Sends a request and reads its response as Modbus ASCII frames on a serial port.</summary>
    public class ModbusAsciiTransport : IDisposable
    {
        private const byte Colon = (byte)':';
        private const byte ExceptionFlag = 0x80;
        private readonly object _syncLock = new object();
        private SerialPort _serialPort;

        internal ModbusAsciiTransport(SerialPort serialPort)
        {
            _serialPort = serialPort ?? throw new ArgumentNullException(nameof(serialPort));
        }

        /// <summary>Milliseconds to wait for each byte of a response.</summary>
        public int ReadTimeout
        {
            get => _serialPort.ReadTimeout;
            set => _serialPort.ReadTimeout = value;
        }

        public int WriteTimeout
        {
            get => _serialPort.WriteTimeout;
            set => _serialPort.WriteTimeout = value;
        }

        /// <summary>How many more times a request is sent after a timeout or a broken response.</summary>
        public int Retries { get; set; } = 3;

        /// <summary>
        /// Sends <paramref name="request"/> (slave address, function code, data) and returns the
        /// response message of the same slave and function, without its LRC. An exception response
        /// throws <see cref="SlaveException"/> at once; a timeout or broken frame is retried.
        /// </summary>
        internal byte[] UnicastMessage(byte[] request)
        {
            lock (_syncLock)
            {
                for (var attempt = 0; ; attempt++)
                {
                    try
                    {
                        _serialPort.DiscardInBuffer();
                        var frame = BuildFrame(request);
                        _serialPort.Write(frame, 0, frame.Length);
                        var response = ReadMessage();
                        if (response[0] != request[0])
                        {
                            throw new IOException($"Response slave address {response[0]} does not match request {request[0]}.");
                        }

                        if (response[1] == (request[1] | ExceptionFlag))
                        {
                            throw new SlaveException(request[1], response.Length > 2 ? response[2] : (byte)0);
                        }

                        if (response[1] != request[1])
                        {
                            throw new IOException($"Response function code {response[1]} does not match request {request[1]}.");
                        }

                        return response;
                    }
                    catch (Exception e) when ((e is TimeoutException || e is IOException) && attempt < Retries)
                    {
                    }
                }
            }
        }

        /// <summary>':', each byte of the message and its LRC as two uppercase hex characters, then CR LF.</summary>
        internal static byte[] BuildFrame(byte[] message)
        {
            var builder = new StringBuilder(":");
            foreach (var b in message)
            {
                builder.Append(b.ToString("X2"));
            }

            builder.Append(CalculateLrc(message).ToString("X2"));
            builder.Append("\r\n");
            return Encoding.ASCII.GetBytes(builder.ToString());
        }

        /// <summary>Two's complement of the sum of the bytes, mod 256.</summary>
        internal static byte CalculateLrc(IEnumerable<byte> message)
        {
            byte sum = 0;
            foreach (var b in message)
            {
                sum += b;
            }

            return (byte)-sum;
        }

        /// <summary>Reads one frame up to CR LF and returns its message, its LRC checked and dropped.</summary>
        private byte[] ReadMessage()
        {
            var line = new List<byte>();
            while (line.Count < 2 || line[line.Count - 2] != '\r' || line[line.Count - 1] != '\n')
            {
                var b = _serialPort.ReadByte();
                if (b < 0)
                {
                    throw new IOException("The serial port closed while reading a response.");
                }

                line.Add((byte)b);
            }

            var start = line.IndexOf(Colon);
            var hexLength = line.Count - 2 - (start + 1);
            if (start < 0 || hexLength < 6 || hexLength % 2 != 0)
            {
                throw new IOException("Response is not a Modbus ASCII frame: " + Encoding.ASCII.GetString(line.ToArray()).Trim());
            }

            var bytes = new byte[hexLength / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                var hex = Encoding.ASCII.GetString(line.ToArray(), start + 1 + i * 2, 2);
                if (!byte.TryParse(hex, System.Globalization.NumberStyles.AllowHexSpecifier, null, out bytes[i]))
                {
                    throw new IOException($"Response holds a character that is not hex: '{hex}'.");
                }
            }

            var message = new byte[bytes.Length - 1];
            Array.Copy(bytes, message, message.Length);
            if (CalculateLrc(message) != bytes[bytes.Length - 1])
            {
                throw new IOException($"Response LRC {bytes[bytes.Length - 1]:X2} does not match {CalculateLrc(message):X2}.");
            }

            return message;
        }

        /// <summary>The transport owns the port it was given: disposing it closes the port.</summary>
        public void Dispose()
        {
            _serialPort?.Dispose();
            _serialPort = null;
        }
    }
}
