/*
 * Declares a module type implementing IModule, with an empty constructor.
 */
using IXDELIA.PriraDex.Global.Shared.Interfaces;

namespace IXDELIA.PriraDex.Business.Oscilloscope
{
    public class OscilloscopeModule:IModule
    {
        public OscilloscopeModule()
        {
        }
    }
}
