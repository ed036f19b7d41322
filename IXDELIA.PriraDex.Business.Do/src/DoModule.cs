/*
 * Declares an IModule implementation whose only member is an empty constructor.
 */
namespace IXDELIA.PriraDex.Business.Do
{
    using Global.Shared.Interfaces;
    using Views;

    public class DoModule : IModule
    {
        public DoModule()
        {
        }
    }
}
