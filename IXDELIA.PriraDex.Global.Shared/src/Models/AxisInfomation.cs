using System.Xml.Serialization;

namespace IXDELIA.PriraDex.Global.Shared.Models
{
    /// <summary>
    /// The drive's axis count and the address distance between two axes.
    /// </summary>
    [XmlRoot]
    public class AxisInfomation
    {
        [XmlElement]
        public uint Number { get; set; } = 1;

        [XmlElement]
        public uint AddressOffset { get; set; }
    }
}
