using System.Collections.Generic;
using System.IO.Ports;
using IXDELIA.PriraDex.Modbus.COM;
using IXDELIA.PriraDex.Modbus.Rtu;

namespace IXDELIA.PriraDex.Modbus.BLESerial
{
    /// <summary>
    /// Serial link to a Bluetooth serial module, which is configured by AT commands on the same
    /// port before the drive's Modbus traffic goes through it.
    /// </summary>
    public class BLESerialStream : SerialPortStream
    {
        public BLESerialStream(string portName, int baudRate, Parity parity, int dataBits, StopBits stopBits)
            : base(portName, baudRate, parity, dataBits, stopBits)
        {
        }

        /// <summary>
        /// Sends the command and reads reply lines until "OK" or "ERROR". A reply line
        /// "+NAME:Drive1" to command NAME gives the value "Drive1"; several value lines are joined
        /// by "\n". A reply that does not end in time throws TimeoutException.
        /// </summary>
        public ATResponse ExecuteATCommand(ATCommand command)
        {
            WriteLine(command.ToString());

            var prefix = "+" + command.Op + ":";
            var values = new List<string>();
            while (true)
            {
                var line = ReadLine().Trim();
                if (line.Length == 0)
                {
                    continue;
                }
                if (line == "OK" || line.StartsWith("ERROR"))
                {
                    return new ATResponse
                    {
                        Success = line == "OK",
                        Value = values.Count > 0 ? string.Join("\n", values) : line
                    };
                }
                values.Add(line.StartsWith(prefix) ? line.Substring(prefix.Length).Trim() : line);
            }
        }
    }
}
