/*
 * Implements IModule with an empty constructor, holding no state and running no logic itself.
 */
using IXDELIA.PriraDex.Global.Shared.Interfaces;

namespace IXDELIA.PriraDex.Business.LinearCurrentLoopParametersAdjust
{
    public class LinearCurrentLoopParametersAdjustModule : IModule
    {
        public LinearCurrentLoopParametersAdjustModule()
        {
        }
    }
}
