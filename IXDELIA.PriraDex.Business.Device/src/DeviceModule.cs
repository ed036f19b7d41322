/*
 * Marks the device area as an IModule; its constructor does no work.
 */
namespace IXDELIA.PriraDex.Business.Device
{
    public class DeviceModule : Global.Shared.Interfaces.IModule
    {
        public DeviceModule()
        {
        }
    }
}
