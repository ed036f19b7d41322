/*
 * Empty module type implementing IModule, declaring no members of its own.
 */
using IXDELIA.PriraDex.Global.Shared.Interfaces;

namespace IXDELIA.PriraDex.Data.Modbus
{
    public class ModbusModule : IModule
    {
    }
}
