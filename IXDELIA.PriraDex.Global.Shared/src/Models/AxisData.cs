/*
 * Groups one axis's function-enable flags with its parameter block for XML serialization; the
 * constructor fills both, so neither is null on a new instance.
 */
using System.Xml.Serialization;

namespace IXDELIA.PriraDex.Global.Shared.Models
{
    //轴数据
    [XmlRoot]
    public class AxisData
    {
        public AxisData()
        {
            this.ServoFunc = new ServoFunction();
            this.ServoParas = new ServoParasData();
        }

        //伺服功能情况
        [XmlElement("ServoFunction")]
        public ServoFunction ServoFunc { get; set; }

        //参数
        [XmlElement("ServoParasData")]
        public ServoParasData ServoParas { get; set; }
    }
}
