/*
 * Implements IModule and declares no members of its own.
 */
using IXDELIA.PriraDex.Global.Shared.Interfaces;

namespace IXDELIA.PriraDex.Logic.Adapter
{
    public class AdapterModule : IModule
    {
    }
}
