using System.Collections.Generic;

namespace IXDELIA.PriraDex.Models.Address
{
    /// <summary>
    /// The address tables by key; "0" is the table of the drives this program connects.
    /// </summary>
    public class ModbusAddressManager
    {
        private readonly Dictionary<string, ModbusAddress> _addresses = new Dictionary<string, ModbusAddress>
        {
            { "0", new ModbusAddress { Device_UserPwdAddress = 46, Device_EncoderType = 53, Device_EncoderResolution = 54 } }
        };

        /// <summary>
        /// Throws KeyNotFoundException for a key without a table.
        /// </summary>
        public ModbusAddress GetAddress(string key)
        {
            return _addresses[key];
        }
    }
}
