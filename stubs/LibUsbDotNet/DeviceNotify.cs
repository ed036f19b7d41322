// Stand-in for LibUsbDotNet.DeviceNotify, which is not served. A device stand-in: with no USB
// driver here no device arrives or leaves, so the notifier it opens never reports anything.
namespace LibUsbDotNet.DeviceNotify
{
    /// <summary>Watches devices arriving and leaving (the project subscribes to nothing on it).</summary>
    public interface IDeviceNotifier
    {
    }

    public static class DeviceNotifier
    {
        public static IDeviceNotifier OpenDeviceNotifier()
        {
            return new SilentDeviceNotifier();
        }

        private class SilentDeviceNotifier : IDeviceNotifier
        {
        }
    }
}
