using System.Xml.Serialization;

namespace IXDELIA.PriraDex.Global.Shared.Models
{
    /// <summary>
    /// One axis of the connected drive. Compared by reference; ToString tells the axes apart.
    /// </summary>
    [XmlRoot]
    public class Motor
    {
        [XmlElement]
        public uint AxisNumber { get; set; }

        [XmlElement]
        public string Name { get; set; }

        [XmlElement]
        public bool IsConnected { get; set; }

        public override string ToString()
        {
            return $"{AxisNumber}: {Name}";
        }
    }
}
