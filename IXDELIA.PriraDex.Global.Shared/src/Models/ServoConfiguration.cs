using System.Xml.Serialization;
using IXDELIA.PriraDex.Global.Shared.Enumerations;

namespace IXDELIA.PriraDex.Global.Shared.Models
{
    /// <summary>
    /// A drive model's configuration, read from Configurations/Configuration_&lt;servo number&gt;.xml.
    /// A new instance holds the built-in defaults.
    /// </summary>
    [XmlRoot]
    public class ServoConfiguration
    {
        [XmlElement]
        public AxisInfomation AxisInfomation { get; set; } = new AxisInfomation();

        [XmlElement]
        public ServoCommands ServoAddresses { get; set; } = new ServoCommands();

        [XmlElement]
        public ServoFeatures ServoFeatures { get; set; } = new ServoFeatures();

        [XmlElement]
        public ServoSeries ServoSeries { get; set; } = ServoSeries.ProNet;
    }
}
