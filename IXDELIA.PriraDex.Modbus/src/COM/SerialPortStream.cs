using System;
using System.IO.Ports;

namespace IXDELIA.PriraDex.Modbus.COM
{
    /// <summary>
    /// A link over one serial (COM) port, opened with fixed port settings and line-oriented:
    /// text lines go out and come back ended by "\r\n".
    /// </summary>
    public class SerialPortStream : IDisposable
    {
        protected readonly SerialPort _serialPort;

        public SerialPortStream(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
        {
            _serialPort = new SerialPort(portName, baudRate, parity, dataBits, stopBits)
            {
                NewLine = "\r\n"
            };
        }

        /// <summary>
        /// Milliseconds a read waits for data before it throws TimeoutException.
        /// </summary>
        public int ReadTimeout
        {
            get { return _serialPort.ReadTimeout; }
            set { _serialPort.ReadTimeout = value; }
        }

        /// <summary>
        /// Milliseconds a write may take before it throws TimeoutException.
        /// </summary>
        public int WriteTimeout
        {
            get { return _serialPort.WriteTimeout; }
            set { _serialPort.WriteTimeout = value; }
        }

        /// <summary>
        /// Opens the port; throws when it does not exist or is in use.
        /// </summary>
        public void Open()
        {
            _serialPort.Open();
            _serialPort.DiscardInBuffer();
        }

        protected void WriteLine(string text)
        {
            _serialPort.WriteLine(text);
        }

        /// <summary>
        /// One line without its "\r\n"; throws TimeoutException after ReadTimeout.
        /// </summary>
        protected string ReadLine()
        {
            return _serialPort.ReadLine();
        }

        public void Dispose()
        {
            if (_serialPort.IsOpen)
            {
                _serialPort.Close();
            }
            _serialPort.Dispose();
        }
    }
}
