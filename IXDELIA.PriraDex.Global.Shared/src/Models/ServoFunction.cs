/*
 * Holds one axis's on/off flags for eleven tool functions, each serialized as its own element. The
 * constructor turns every flag on, so a fresh instance enables everything.
 */
using System.Xml.Serialization;

namespace IXDELIA.PriraDex.Global.Shared.Models
{
    //启用的伺服功能情况
    [XmlRoot("ServoFunction")]
    public class ServoFunction
    {
        /// <summary>
        /// XmlSerializer runs this constructor before reading, and it sets only the elements
        /// present. Any flag missing from the XML therefore stays true.
        /// </summary>
        public ServoFunction()
        {
            this.EncoderSetting = true;
            this.ControlMode = true;
            this.Di = true;
            this.Do = true;
            this.Fft = true;
            this.ManualParametersTuning = true;
            this.Jog = true;
            this.MechanicalFeatures = true;
            this.Monitor = true;
            this.Oscilloscope = true;
            this.ParametersEditor = true;
        }

        //功能是否启用的标志
        [XmlElement]
        public bool EncoderSetting { get; set; }

        [XmlElement]
        public bool ControlMode { get; set; }

        [XmlElement]
        public bool Jog { get; set; }

        [XmlElement]
        public bool Fft { get; set; }

        [XmlElement]
        public bool MechanicalFeatures { get; set; }

        [XmlElement]
        public bool Di { get; set; }

        [XmlElement]
        public bool Do { get; set; }

        [XmlElement]
        public bool Monitor { get; set; }

        [XmlElement]
        public bool Oscilloscope { get; set; }

        [XmlElement]
        public bool ParametersEditor { get; set; }

        /// <summary>
        /// ServoDevice.ToString writes this flag under the ManualDiagnose tag, not under its own
        /// name.
        /// </summary>
        [XmlElement]
        public bool ManualParametersTuning { get; set; }
    }
}
