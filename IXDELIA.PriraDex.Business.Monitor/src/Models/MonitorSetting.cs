using System.Xml.Serialization;

namespace IXDELIA.PriraDex.Business.Monitor.Models
{
    /// <summary>
    /// Whether the monitor parameter at an address of an axis is monitored.
    /// </summary>
    public class MonitorSetting
    {
        [XmlAttribute]
        public int Address { get; set; }

        [XmlAttribute]
        public uint AxisNumber { get; set; }

        [XmlAttribute]
        public bool IsMonitoring { get; set; }
    }
}
