/*
 * Declares an empty module class that implements the shared IModule interface.
 */
using IXDELIA.PriraDex.Global.Shared;
using IXDELIA.PriraDex.Global.Shared.Interfaces;

namespace IXDELIA.PriraDex.Business.Fft
{
    public class FftModule : IModule
    {
    }
}
