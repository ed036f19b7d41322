/*
 * Declares the module type for this feature; its constructor does nothing.
 */
using IXDELIA.PriraDex.Global.Shared.Interfaces;

namespace IXDELIA.PriraDex.Business.InputReference
{
    public class InputReferenceModule : IModule
    {
        public InputReferenceModule()
        {
        }
    }
}
