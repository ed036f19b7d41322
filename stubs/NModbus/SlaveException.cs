// Stand-in for NModbus's SlaveException (old NModbus4 API, namespace Modbus), which is not served:
// the slave answered a request with a Modbus exception response.
using System;

namespace Modbus
{
    public class SlaveException : Exception
    {
        public SlaveException(byte functionCode, byte slaveExceptionCode)
            : base($"Function code {functionCode}: slave exception code {slaveExceptionCode}.")
        {
        }
    }
}
