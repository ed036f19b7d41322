// Stand-in for LibUsbDotNet.Info (the type of UsbDevice.Info), which is not served.
namespace LibUsbDotNet.Info
{
    /// <summary>The descriptor strings of an opened device.</summary>
    public abstract class UsbDeviceInfo
    {
        public abstract string ProductString { get; }

        public abstract string SerialString { get; }
    }
}
