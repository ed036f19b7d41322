/*
 * Immutable settings for one drive link: serial port, baud rate, framing, slave address and
 * EtherCAT slave info, which a communicate service receives through SetConfig. The short
 * constructor fixes the framing and forwards to the full one.
 */
using IXDELIA.EtherCatMasterDataLayer.ECDataStruct;
using System;
using System.IO.Ports;

namespace IXDELIA.PriraDex.Models.Communicate
{
    public class CommunicateConfig
    {
        public String COM { get; }
        public Int32 BaudRate { get; }
        public Parity Parity { get; }
        public Int32 DataBits { get; }
        public StopBits StopBits { get; }
        public Byte SlaveAddress { get; }
        public SlaveInfo SlaveInfo { get;}
       

        public CommunicateConfig(
            String com, 
            int baudRate, 
            Parity parity,
            Int32 dataBits,
            StopBits stopBits,
            Byte slaveAddress, 
            SlaveInfo slaveInfo)
        {
            this.COM = com;
            this.BaudRate = baudRate;
            this.Parity = parity;
            this.DataBits = dataBits;
            this.StopBits = stopBits;
            this.SlaveAddress = slaveAddress;
            this.SlaveInfo = slaveInfo;
        }

        /// <summary>
        /// With no arguments this gives COM1 at 9600 baud, slave address 1 and null slave info,
        /// always with odd parity, 8 data bits and one stop bit; a call with three positional
        /// arguments, as the serial search makes, resolves here.
        /// </summary>
        public CommunicateConfig(
            String com = "COM1", 
            int baudRate = 9600, 
            Byte slaveAddress = 1, 
            SlaveInfo slaveInfo = null) : 
            this(com, baudRate, Parity.Odd, 8, StopBits.One, slaveAddress, slaveInfo)
        { }
    }
}
