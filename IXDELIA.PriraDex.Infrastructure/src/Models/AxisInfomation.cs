/*
 * XML-serializable axis settings; a new instance starts as axis number 1 with a zero address
 * offset.
 */
using System.Xml.Serialization;

namespace IXDELIA.PriraDex.Infrastructure.Models
{
    [XmlRoot]
    public class AxisInfomation
    {
        public AxisInfomation()
        {
            Number = 1;
            AddressOffset = 0;
        }
        [XmlElement()]
        public uint Number { get; set; }
        [XmlElement()]
        public uint AddressOffset { get; set; }
    }
}
