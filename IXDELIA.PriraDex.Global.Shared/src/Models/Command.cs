using System.Xml.Serialization;
using IXDELIA.PriraDex.Global.Shared.Enumerations;

namespace IXDELIA.PriraDex.Global.Shared.Models
{
    /// <summary>
    /// A register of the drive: its address, an optional digit or bit within it, and whether the
    /// per-axis address offset applies.
    /// </summary>
    [XmlRoot]
    public class Command
    {
        [XmlElement]
        public uint Address { get; set; }

        [XmlElement]
        public uint? BitNumber { get; set; }

        [XmlElement]
        public bool NeedOffset { get; set; }

        /// <summary>
        /// Defaults to UnsignedShort, a type every reader can convert.
        /// </summary>
        [XmlElement]
        public DataType DataType { get; set; } = DataType.UnsignedShort;
    }
}
