/*
 * Declares an empty module type that implements IModule and has no members.
 */
namespace IXDELIA.PriraDex.Logic.Database
{
    using Global.Shared.Interfaces;

    public class ParametersProviderModule : IModule
    {
    }
}
