/*
 * Records, for each servo feature, whether it can be used online and offline and which Authority
 * it requires. ServoFeatures holds one such entry per feature, and each property is read from an
 * XML element of the same name when loaded with XmlSerializer.
 */
using System;
using IXDELIA.PriraDex.Models.Enums;
using System.Xml.Serialization;
namespace IXDELIA.PriraDex.Models.Device
{
    /// <summary>
    /// When the XML leaves out a field, the Booleans stay false and Authority keeps its enum
    /// default.
    /// </summary>
    public class ServoFeature
    {
        public Boolean OnlineAvailable { get; set; }
        public Boolean OfflineAvailable { get; set; }
        public Authority Authority { get; set; }
    }

    public class ServoFeatures
    {
        /// <summary>
        /// A feature whose element is absent stays null after deserialization, since no property
        /// has an initializer, so readers must allow for a missing entry.
        /// </summary>
        [XmlElement]
        public ServoFeature Alarm { get; set; }
        [XmlElement]
        public ServoFeature ControlMode { get; set; }
        [XmlElement]
        public ServoFeature Di { get; set; }
        [XmlElement]
        public ServoFeature Do { get; set; }
        [XmlElement]
        public ServoFeature EncoderSetting { get; set; }
        [XmlElement]
        public ServoFeature Fft { get; set; }
        [XmlElement]
        public ServoFeature Homing { get; set; }
        [XmlElement]
        public ServoFeature InertiaDetection { get; set; }
        [XmlElement]
        public ServoFeature InputReference { get; set; }
        [XmlElement]
        public ServoFeature Jog { get; set; }
        [XmlElement]
        public ServoFeature ManualParametersTuning { get; set; }
        [XmlElement]
        public ServoFeature MechanicalFeatures { get; set; }
        [XmlElement]
        public ServoFeature Monitor { get; set; }
        [XmlElement]
        public ServoFeature OffsetAdjustments { get; set; }
        [XmlElement]
        public ServoFeature Oscilloscope { get; set; }
        [XmlElement]
        public ServoFeature ParametersEditor { get; set; }
        [XmlElement]
        public ServoFeature SearchingPhaseOrigin { get; set; }
        [XmlElement]
        public ServoFeature UpgradeFirmwareOnline { get; set; }
    }
}
