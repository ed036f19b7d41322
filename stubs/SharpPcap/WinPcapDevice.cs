// Stand-in for SharpPcap.WinPcap.WinPcapDevice and SharpPcap.LibPcap.PcapAddress (the pre-5.x
// SharpPcap API the project calls). A device stand-in: CaptureDeviceList never holds one.
using System.Collections.ObjectModel;
using System.Net.NetworkInformation;
using SharpPcap.LibPcap;

namespace SharpPcap.LibPcap
{
    /// <summary>One address of an adapter.</summary>
    public class PcapAddress
    {
    }
}

namespace SharpPcap.WinPcap
{
    /// <summary>An adapter captured on through WinPcap.</summary>
    public abstract class WinPcapDevice : ICaptureDevice
    {
        public abstract bool Opened { get; }

        public abstract ReadOnlyCollection<PcapAddress> Addresses { get; }

        public abstract PhysicalAddress MacAddress { get; }

        public abstract void Open();

        public abstract void Close();
    }
}
