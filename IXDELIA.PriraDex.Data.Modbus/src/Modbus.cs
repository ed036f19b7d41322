/*
 * Drives one Modbus slave over a serial line in ASCII mode by reading and writing 16-bit holding
 * registers. Open rebuilds the serial port from the stored configuration, opens it and wraps it in
 * a serial master with fixed timeouts and retries, while Close tears both down and sets them to
 * null. The read and write methods throw NullReferenceException unless Open has run first, and
 * addresses, counts and values keep only their low 16 bits.
 */
using System;
using System.IO.Ports;
using System.Threading.Tasks;
using IXDELIA.PriraDex.Global.Shared.Models;
using Modbus.Device;

namespace IXDELIA.PriraDex.Data.Modbus
{
    public class Modbus : Global.Shared.Interfaces.IDevice, IDisposable
    {
        const int ReadTimeout = 100;
        const int Retries = 10;
        const int WriteTimeout = 100;
        IModbusSerialMaster _master;
        SerialPort _serialPort;
        /// <summary>
        /// Slave address 1 until a configuration supplies another; it is sent with every request.
        /// </summary>
        byte _slaveAddress;


        Configuration _configuration = new Configuration();

        public Modbus()
        {
            _serialPort = new SerialPort();
            _slaveAddress = 1;
        }

        public bool IsOpen => _serialPort != null && _serialPort.IsOpen;

        public string[] ComputerPorts => SerialPort.GetPortNames();

        public void Close()
        {
            // Buffers are discarded only on an open port; once both fields are null, repeated
            // calls do nothing more.
            if (_serialPort?.IsOpen == true)
            {
                _serialPort?.DiscardInBuffer();
                _serialPort?.DiscardOutBuffer();
            }

            _serialPort?.Close();
            _serialPort?.Dispose();
            _serialPort = null;
            _master?.Dispose();
            _master = null;
        }

        public void Dispose()
        {
            Close();
        }

        public void Open()
        {
            // Close leaves _serialPort null, so SetConfiguration must run next to build a fresh
            // port from the stored settings before it is opened.
            Close();
            SetConfiguration(_configuration);
            _serialPort.Open();
            _master = ModbusSerialMaster.CreateAscii(_serialPort);
            _master.Transport.ReadTimeout = ReadTimeout;
            _master.Transport.WriteTimeout = WriteTimeout;
            _master.Transport.Retries = Retries;
        }

        public async Task<int> ReadAsync(uint address)
        {
            var data = await ReadAsync(address, 1);
            // Anything other than exactly one value, including a null result, is reported as
            // IOException.
            if (data?.Length != 1)
            {
                throw new System.IO.IOException();
            }

            return data[0];
        }

        public async Task<int[]> ReadAsync(uint address, uint number)
        {
            if (_master == null)
            {
                throw new System.NullReferenceException();
            }

            // Truncating casts: address 70000 becomes 4464 (70000 - 65536).
            var startAddress = (ushort) address;
            var numberOfPoints = (ushort) number;


            var readTask = _master.ReadHoldingRegistersAsync(_slaveAddress, startAddress, numberOfPoints);
            if (readTask == null)
            {
                throw new System.IO.IOException();
            }

            var data = await readTask;
            if (data == null)
            {
                throw new System.IO.IOException();
            }

            // Register values are unsigned, so results range from 0 to 65535.
            return Array.ConvertAll(data, Convert.ToInt32);
        }

        public void SetConfiguration(Configuration configuration)
        {
            // Only stores settings and builds an unopened port; they take effect on the next Open.
            _configuration = configuration;
            _serialPort = new SerialPort(configuration.PortName, configuration.BaudRate, configuration.Parity,
                configuration.DataBits, configuration.StopBits);
            _slaveAddress = configuration.SlaveAddress;
        }

        public async Task WriteAsync(uint address, int data)
        {
            var itemAddress = (ushort) address;
            // Only the low 16 bits are sent: -1 becomes 65535, which a later read returns as
            // 65535.
            var value = (ushort) data;

            if (_master == null)
            {
                throw new System.NullReferenceException();
            }

            await _master.WriteSingleRegisterAsync(_slaveAddress, itemAddress, value);
        }

        public async Task WriteAsync(uint address, int[] data)
        {
            if (data == null)
            {
                throw new System.ArgumentNullException(nameof(data));
            }

            // A single value goes through the single-register write; any other length, including
            // zero, uses the multiple-register write.
            if (data.Length == 1)
            {
                await WriteAsync(address, data[0]);
            }
            else
            {
                var startAddress = (ushort) address;
                var values = Array.ConvertAll(data, input => (ushort) input);

                if (_master == null)
                {
                    throw new System.NullReferenceException();
                }

                await _master.WriteMultipleRegistersAsync(_slaveAddress, startAddress, values);
            }
        }
    }
}
