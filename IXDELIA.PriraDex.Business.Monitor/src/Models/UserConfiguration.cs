using System.Collections.Generic;
using System.Xml.Serialization;

namespace IXDELIA.PriraDex.Business.Monitor.Models
{
    /// <summary>
    /// The user's monitor choices, one entry per drive (MonitorModel.ProjectionXmlPath).
    /// </summary>
    [XmlRoot]
    public class UserConfiguration
    {
        [XmlArray]
        public List<MonitorConfiguration> MonitorConfigurations { get; set; } = new List<MonitorConfiguration>();
    }
}
