using System.Xml.Serialization;

namespace IXDELIA.PriraDex.Infrastructure
{
    /// <summary>
    /// An EtherCAT slave description file (ESI, root element EtherCATInfo), read with
    /// XmlSerializer: only the parts the program reads, its devices and their object dictionary.
    /// Other elements of the file are skipped.
    /// </summary>
    [XmlRoot("EtherCATInfo")]
    public class EtherCATInfo
    {
        public EtherCATInfoDescriptions Descriptions { get; set; }
    }

    public class EtherCATInfoDescriptions
    {
        [XmlArrayItem("Device")]
        public EtherCATInfoDescriptionsDevice[] Devices { get; set; }
    }

    public class EtherCATInfoDescriptionsDevice
    {
        /// <summary>
        /// The device type, e.g. "Drive ED3L"; its text is in Value.
        /// </summary>
        public EtherCATInfoText Type { get; set; }

        /// <summary>
        /// The device name; with one Name per language, the last one read is kept.
        /// </summary>
        public EtherCATInfoText Name { get; set; }

        public EtherCATInfoDescriptionsDeviceProfile Profile { get; set; }
    }

    /// <summary>
    /// An element holding text, with attributes such as LcId or ProductCode that are not read.
    /// </summary>
    public class EtherCATInfoText
    {
        [XmlText]
        public string Value { get; set; }
    }

    public class EtherCATInfoDescriptionsDeviceProfile
    {
        public EtherCATInfoDescriptionsDeviceProfileDictionary Dictionary { get; set; }
    }

    public class EtherCATInfoDescriptionsDeviceProfileDictionary
    {
        [XmlArrayItem("Object")]
        public EtherCATInfoDescriptionsDeviceProfileDictionaryObject[] Objects { get; set; }
    }

    /// <summary>
    /// One object of the dictionary: Index as written in the file ("#x2003"), its name and size
    /// in bits.
    /// </summary>
    public class EtherCATInfoDescriptionsDeviceProfileDictionaryObject
    {
        public string Index { get; set; }

        public string Name { get; set; }

        public int BitSize { get; set; }
    }
}
