// Stand-in for LibUsbDotNet.Main (UsbRegistry, endpoint ids, ErrorCode), which is not served.
// A device stand-in: no registry entry is ever made here (see UsbDevice.AllWinUsbDevices).
namespace LibUsbDotNet.Main
{
    /// <summary>An entry of the list of attached devices, opened into a <see cref="UsbDevice"/>.</summary>
    public abstract class UsbRegistry
    {
        public abstract string FullName { get; }

        public abstract int Vid { get; }

        public abstract int Pid { get; }

        public abstract bool Open(out UsbDevice usbDevice);
    }

    public enum ReadEndpointID : byte
    {
        Ep01 = 0x81
    }

    public enum WriteEndpointID : byte
    {
        Ep01 = 0x01
    }

    public enum ErrorCode
    {
        None = 0
    }
}
