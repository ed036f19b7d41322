// Stand-in for LibUsbDotNet (UsbDevice, IUsbDevice, UsbEndpointReader/Writer), which is not served.
// A device stand-in: this machine has no WinUSB driver, so no device is ever listed and the
// project's no-device paths run. Only the members the project calls are here.
using System.Collections.Generic;
using LibUsbDotNet.Info;
using LibUsbDotNet.Main;

namespace LibUsbDotNet
{
    /// <summary>An opened USB device, got from <see cref="UsbRegistry.Open"/>.</summary>
    public abstract class UsbDevice
    {
        /// <summary>The WinUSB devices attached now; always empty here (no WinUSB driver).</summary>
        public static List<UsbRegistry> AllWinUsbDevices => new List<UsbRegistry>();

        public abstract bool IsOpen { get; }

        public abstract UsbDeviceInfo Info { get; }

        public abstract bool Open();

        public abstract bool Close();

        public abstract UsbEndpointReader OpenEndpointReader(ReadEndpointID readEndpointID);

        public abstract UsbEndpointWriter OpenEndpointWriter(WriteEndpointID writeEndpointID);
    }

    /// <summary>A device that needs its configuration set and interface claimed (WinUSB/libusb).</summary>
    public interface IUsbDevice
    {
        bool SetConfiguration(byte config);

        bool ClaimInterface(int interfaceID);
    }

    /// <summary>Bulk-in endpoint of an opened device.</summary>
    public abstract class UsbEndpointReader
    {
        public abstract ErrorCode Read(byte[] buffer, int offset, int count, int timeout, out int transferLength);
    }

    /// <summary>Bulk-out endpoint of an opened device.</summary>
    public abstract class UsbEndpointWriter
    {
        public abstract ErrorCode Write(byte[] buffer, int offset, int count, int timeout, out int transferLength);
    }
}
