/*
 * Holds serial-port settings and a byte slave address, with defaults set in the constructor and a
 * one-line text form for display.
 */
using System.IO.Ports;

namespace IXDELIA.PriraDex.Global.Shared.Models
{
    public class Configuration
    {
        public Configuration()
        {
            // Default Values
            this.PortName = "COM1";
            // Defaults are COM1, 4800 baud, odd parity, 8 data bits, one stop bit and slave 1;
            // callers overwrite only what differs.
            this.BaudRate = 4800;
            this.Parity = Parity.Odd;
            this.DataBits = 8;
            this.StopBits = StopBits.One;
            this.SlaveAddress = 1;
        }

        public int BaudRate
        {
            get; set;
        }

        public int DataBits
        {
            get; set;
        }

        public Parity Parity
        {
            get; set;
        }

        // COM1 etc.
        public string PortName
        {
            get; set;
        }

        public byte SlaveAddress
        {
            get; set;
        }

        public StopBits StopBits
        {
            get; set;
        }

        #region 方法

        /// <summary>
        /// Lists all six settings in fixed order, e.g. "PortName: COM1, BaudRate: 4800, Parity:
        /// Odd, DataBits: 8, StopBits: One, SlaveAddress: 1".
        /// </summary>
        public override string ToString()
        {
            return string.Format("PortName: {0}, BaudRate: {1}, Parity: {2}, DataBits: {3}, StopBits: {4}, SlaveAddress: {5}",
                PortName, BaudRate, Parity, DataBits, StopBits, SlaveAddress);
        }

        #endregion 方法
    }
}
