using System.Collections.Generic;
using System.Xml.Serialization;

namespace IXDELIA.PriraDex.Business.Monitor.Models
{
    /// <summary>
    /// The monitor choices for one drive, named by its servo name.
    /// </summary>
    public class MonitorConfiguration
    {
        [XmlAttribute]
        public string Device { get; set; }

        [XmlArray]
        public List<MonitorSetting> MonitorSettings { get; set; } = new List<MonitorSetting>();
    }
}
