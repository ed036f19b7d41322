/*
 * Makes the linear position and speed loop parameter feature an IModule, with no state or setup.
 */
using IXDELIA.PriraDex.Global.Shared.Interfaces;

namespace IXDELIA.PriraDex.Business.LinearPositionAndSpeedLoopParametersAdjust
{
    public class LinearPositionAndSpeedLoopParametersAdjustModule : IModule
    {
        public LinearPositionAndSpeedLoopParametersAdjustModule()
        {
        }
    }
}
