// Stand-in for SharpPcap's capture device list (the pre-5.x API the project calls), which is not
// served in that form. A device stand-in: no capture driver (WinPcap) is here, so the list holds
// no adapter and the project's no-device path runs. Only the members the project calls are here.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.NetworkInformation;

namespace SharpPcap
{
    /// <summary>A network adapter that packets are captured on.</summary>
    public interface ICaptureDevice
    {
        PhysicalAddress MacAddress { get; }

        void Close();
    }

    /// <summary>The capture adapters of this machine.</summary>
    public sealed class CaptureDeviceList : ReadOnlyCollection<ICaptureDevice>
    {
        private CaptureDeviceList() : base(new List<ICaptureDevice>())
        {
        }

        public static CaptureDeviceList Instance { get; } = new CaptureDeviceList();
    }
}
