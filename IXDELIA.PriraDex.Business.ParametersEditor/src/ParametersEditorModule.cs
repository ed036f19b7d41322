/*
 * Declares a module type implementing IModule whose constructor does nothing.
 */
using IXDELIA.PriraDex.Global.Shared.Interfaces;

namespace IXDELIA.PriraDex.Business.ParametersEditor
{
    public class ParametersEditorModule : IModule
    {
        public ParametersEditorModule()
        {
        }
    }
}
