/*
 * Declares a module type implementing IModule whose constructor does nothing.
 */
using IXDELIA.PriraDex.Global.Shared.Interfaces;

namespace IXDELIA.PriraDex.Business.ManualParametersTuning
{
    public class ManualParametersTuningModule : IModule
    {
        public ManualParametersTuningModule()
        {
        }
    }
}
