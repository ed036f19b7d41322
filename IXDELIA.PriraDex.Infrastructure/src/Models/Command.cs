/*
 * XML-serializable device command giving an address, an optional bit number, an offset flag and a
 * data type; by default there is no bit number, no offset and the type is UInt64.
 */
using IXDELIA.PriraDex.Models.Enums;
using System.Xml.Serialization;

namespace IXDELIA.PriraDex.Infrastructure.Models
{
    [XmlRoot]
    public class Command
    {
        public Command()
        {
            BitNumber = null;
            NeedOffset = false;
            DataType = DataType.UInt64;
        }
        [XmlElement()]
        public uint Address { get; set; }
        [XmlElement()]
        public uint? BitNumber { get; set; }
        [XmlElement()]
        public bool NeedOffset { get; set; }
        [XmlElement()]
        public DataType DataType { get; set; }
    }
}
