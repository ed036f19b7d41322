/*
 * Reads and writes, per axis number, which HomeInputPort is assigned to the Shom and Org inputs,
 * all asynchronously.
 */
using System.Threading.Tasks;

namespace IXDELIA.PriraDex.Global.Shared.Interfaces
{
    using Enumerations;

    public interface IDiModule : IModule
    {
        Task<HomeInputPort> ReadShomPort(uint axisNumber);

        Task<HomeInputPort> ReadOrgPort(uint axisNumber);

        Task WriteShomPort(HomeInputPort port, uint axisNumber);

        Task WriteOrgPort(HomeInputPort port, uint axisNumber);
    }
}
