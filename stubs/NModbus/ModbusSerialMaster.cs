// Stand-in for NModbus's serial master (old NModbus4 API, namespace Modbus.Device), which is not
// served. It builds the holding-register requests the project calls, sends them over its transport
// (Modbus ASCII on the given SerialPort) and checks each response against its request. Only the
// members the project calls are here.
using System;
using System.IO;
using System.IO.Ports;
using System.Threading.Tasks;
using Modbus.IO;

namespace Modbus.Device
{
    public interface IModbusSerialMaster : IDisposable
    {
        ModbusAsciiTransport Transport { get; }

        Task<ushort[]> ReadHoldingRegistersAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints);

        Task WriteSingleRegisterAsync(byte slaveAddress, ushort registerAddress, ushort value);

        Task WriteMultipleRegistersAsync(byte slaveAddress, ushort startAddress, ushort[] data);
    }

    public class ModbusSerialMaster : IModbusSerialMaster
    {
        private const byte ReadHoldingRegisters = 0x03;
        private const byte WriteSingleRegister = 0x06;
        private const byte WriteMultipleRegisters = 0x10;

        private ModbusSerialMaster(ModbusAsciiTransport transport)
        {
            Transport = transport;
        }

        public ModbusAsciiTransport Transport { get; }

        /// <summary>A master speaking Modbus ASCII on <paramref name="serialPort"/>, which must be open.</summary>
        public static ModbusSerialMaster CreateAscii(SerialPort serialPort)
        {
            return new ModbusSerialMaster(new ModbusAsciiTransport(serialPort));
        }

        public Task<ushort[]> ReadHoldingRegistersAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return Task.Run(() =>
            {
                var response = Transport.UnicastMessage(new byte[]
                {
                    slaveAddress, ReadHoldingRegisters, Hi(startAddress), Lo(startAddress), Hi(numberOfPoints), Lo(numberOfPoints)
                });
                // Slave, function, byte count, then two bytes per register, high byte first.
                if (response.Length != 3 + numberOfPoints * 2 || response[2] != numberOfPoints * 2)
                {
                    throw new IOException($"Read response holds {response.Length - 3} data bytes, expected {numberOfPoints * 2}.");
                }

                var registers = new ushort[numberOfPoints];
                for (var i = 0; i < registers.Length; i++)
                {
                    registers[i] = (ushort)((response[3 + i * 2] << 8) | response[4 + i * 2]);
                }

                return registers;
            });
        }

        public Task WriteSingleRegisterAsync(byte slaveAddress, ushort registerAddress, ushort value)
        {
            return Task.Run(() =>
            {
                var request = new byte[]
                {
                    slaveAddress, WriteSingleRegister, Hi(registerAddress), Lo(registerAddress), Hi(value), Lo(value)
                };
                // The slave answers a single-register write with an echo of the request.
                CheckEcho(request, Transport.UnicastMessage(request), request.Length);
            });
        }

        public Task WriteMultipleRegistersAsync(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            return Task.Run(() =>
            {
                var request = new byte[7 + data.Length * 2];
                request[0] = slaveAddress;
                request[1] = WriteMultipleRegisters;
                request[2] = Hi(startAddress);
                request[3] = Lo(startAddress);
                request[4] = Hi((ushort)data.Length);
                request[5] = Lo((ushort)data.Length);
                request[6] = (byte)(data.Length * 2);
                for (var i = 0; i < data.Length; i++)
                {
                    request[7 + i * 2] = Hi(data[i]);
                    request[8 + i * 2] = Lo(data[i]);
                }

                // The slave answers with slave, function, start address and quantity of the request.
                CheckEcho(request, Transport.UnicastMessage(request), 6);
            });
        }

        public void Dispose()
        {
            Transport.Dispose();
        }

        private static void CheckEcho(byte[] request, byte[] response, int length)
        {
            if (response.Length != length)
            {
                throw new IOException($"Write response is {response.Length} bytes long, expected {length}.");
            }

            for (var i = 0; i < length; i++)
            {
                if (response[i] != request[i])
                {
                    throw new IOException("Write response does not echo the request.");
                }
            }
        }

        private static byte Hi(ushort value) => (byte)(value >> 8);

        private static byte Lo(ushort value) => (byte)value;
    }
}
